/*
 * Gives every entity an identity key, either supplied or a fresh Guid, and makes Equals, the ==
 * and != operators and the hash code all depend on that key alone rather than on object reference.
 * Equals routes through the overloaded ==, which compares the two keys with the key's own Equals,
 * so subclasses inherit key-based comparison.
 */
using System;

namespace PubConsole
{
    /// <summary>
    /// 该类是一个实体基类，实体指保存业务数据
    /// 数据操作都需要去实体
    /// </summary>
    public abstract class BaseEntity : IEntity
    {
        //标识每一个实体
        private object key;

        /// <summary>
        /// 默认构造方法
        /// </summary>
        protected BaseEntity()
            : this(null)
        {

        }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="key">实体id</param>
        protected BaseEntity(object key)
        {
            // A non-null key passed in by a subclass is kept as given, so two separate instances
            // built with the same key compare equal.
            this.key = key;

            //如果id=null 创建一个key
            //ke仅仅标识每一个实体 
            if (this.key == null)
            {
                // Each call yields a different Guid, so two entities made with the parameterless
                // constructor are never equal to each other.
                this.key = NewKey();
            }
        }
        /// <summary>
        /// 标识每一个实体
        /// </summary>
        public object Key
        {
            get { return key; }
            //用于内部赋值
            internal set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Key", "The Key property cannot be set to null.");
                }
                key = value;
            }
        }

        //产生一个guid，存到key
        public static object NewKey()
        {
            return Guid.NewGuid();
        }

        //我们都知道重写 == 比较符时，需要同时重写object的Equals方法
        public override bool Equals(object entity)
        {
            // Arguments that are null or not entities return false; two entities of different
            // subclasses with equal keys return true.
            return entity != null && entity is BaseEntity && this == (BaseEntity)entity;
        }

        //重写 == ，用于两个实体比较 ，实体不再是对象比较，实体比较指标识是否相同
        public static bool operator ==(BaseEntity base1, BaseEntity base2)
        {
            //两个null==为true
            if ((object)base1 == null && (object)base2 == null)
            {
                return true;
            }

            //只要其中一个为null，==就为false
            if ((object)base1 == null || (object)base2 == null)
            {
                return false;
            }

            //比较实体标识
            if (!base1.Key.Equals(base2.Key))
            {
                return false;
            }

            //两个对象==为true
            return true;
        }

        public static bool operator !=(BaseEntity base1, BaseEntity base2)
        {
            return !(base1 == base2);
        }

        //当重写Equals方法时需要，也同时重写 GetHashCode
        public override int GetHashCode()
        {
            if (key != null)
            {
                return key.GetHashCode();
            }

            {
                return 0;
            }
        }
    }
}
