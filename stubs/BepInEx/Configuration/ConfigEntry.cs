// Stand-in for one setting in the mod loader's settings file (BepInEx.Configuration); written from the plug-in's calls.
using System;

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        private readonly Action<T> save;
        private T value;

        internal ConfigEntry(T value, Action<T> save)
        {
            this.value = value;
            this.save = save;
        }

        public T Value
        {
            get => value;
            set
            {
                this.value = value;
                save(value);
            }
        }
    }
}
