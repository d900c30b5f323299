/*
 * Static registry that maps a module's type to its single instance and is shared across the whole
 * program.
 */
using System;
using System.Collections.Generic;

namespace Rebellion
{
    /// <summary>
    /// 服务器工厂
    /// </summary>
    public static class ModuleLocator
    {
        /// <summary>
        /// 存储服务器的词典
        /// </summary>
        private static Dictionary<Type, GameModule> _modules = new Dictionary<Type, GameModule>();

        /// <summary>
        /// 获取服务
        /// </summary>
        public static T Get<T>() where T : class, GameModule
        {
            GameModule service;
            if (_modules.TryGetValue(typeof(T), out service))
            {
                return service as T;
            }

            return null;
        }

        /// <summary>
        /// 添加服务
        /// </summary>
        public static void Register<T>(T module) where T : class, GameModule
        {
            // The first registration wins, and registering the same type again is silently
            // ignored. Unregister must come first to replace a module.
            if (!_modules.ContainsKey(typeof(T)))
            {
                // The key is the generic argument T, not the runtime type, so Get must ask for the
                // same type that was used here.
                _modules.Add(typeof(T), module);
            }
        }

        /// <summary>
        /// 移除服务
        /// </summary>
        public static void Unregister<T>() where T : class, GameModule
        {
            _modules.Remove(typeof(T));
        }
    }

}
