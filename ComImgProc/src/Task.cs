using System;

namespace ComImgProc
{
    /// <summary>
    /// 任务类，包含图像处理的各种功能相关属性
    /// </summary>
    public abstract class Task : IComparable<Task>, IEquatable<Task>
    {
        /// <summary>
        /// 优先级常量0
        /// </summary>
        public const int PrioriyZero = 0;

        /// <summary>
        /// 优先级常量1
        /// </summary>
        public const int PrioriyOne = 1;

        /// <summary>
        /// 优先级常量2
        /// </summary>
        public const int PrioriyTwo = 2;

        /// <summary>
        /// 优先级常量3
        /// </summary>
        public const int PrioriyThree = 3;

        /// <summary>
        /// 操作名称属性
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 操作类型属性
        /// </summary>
        public TaskType Type { get; set; }
        /// <summary>
        /// 任务ToolTip属性
        /// </summary>
        public string ToolTip { get; set; }
        /// <summary>
        /// 任务优先级属性，优先级从小到大
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        /// 任务比较函数，用于泛型任务队列出列时排序
        /// </summary>
        /// <param name="obj">任务对象</param>
        /// <returns>相等返回0，大于返回1，小于返回-1</returns>
        public int CompareTo(Task obj)
        {
            int flag = 0;

            // 如果this实例小于(在排序顺序中遵从)另一个任务对象，返回-1，说明优先级比较大
            if (this.Priority < obj.Priority)
            {
                flag = -1;
            }
            else if (this.Priority == obj.Priority)
            {
                // 如果当前任务实例等于另一个任务对象，返回0
                flag = 0;
            }
            else
            {
                // 如果当前实例大于另一个任务对象，返回1
                flag = 1;
            }

            return flag;
        }

        /// <summary>
        /// Task类中IEquatable接口实现
        /// </summary>
        /// <param name="obj">Task对象</param>
        /// <returns>如果Name或Type相等，返回true</returns>
        public bool Equals(Task obj)
        {
            bool flag = false;

            // 判断当前实例和任务对象是否相等
            if (obj.Type == this.Type || obj.Name == this.Name)
            {
                flag = true;
            }
            else
            {
                flag = false;
            }

            return flag;
        }

    }
}
