namespace Welritra
{
    public abstract class Singleton<T> where T : class, new()
    {
        /// <summary>
        /// The only instance
        /// </summary>
        private static T _instance;

        /// <summary>
        /// The syslock for thread-safe
        /// </summary>
        private static readonly object syslock = new object();

        /// <summary>
        /// Prevents a default instance of the <see cref="Singleton&lt;T&gt;" /> class from being
        /// created
        /// </summary>
        protected Singleton()
        {
        }

        /// <summary>
        /// Gets the only instance
        /// </summary>
        public static T Instance
        {
            get
            {
                // 这里之所以要双检查，目的是降低线程锁竞争。
                if (_instance == null)
                {
                    lock (syslock)
                    {
                        if (_instance == null)
                        {
                            _instance = new T();
                        }
                    }
                }

                return _instance;
            }
        }
    }
}
