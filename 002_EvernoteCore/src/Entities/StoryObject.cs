/*
 * Value wrapper that remembers the value before the last change. The old value is recorded only
 * once the wrapper is initialized: the first SetValue(5) on a fresh StoryObject<int> gives Value 5
 * and PreviousValue 5, and a later SetValue(7) gives 7 and 5. Setting a value equal to the current
 * one returns false and changes nothing, which includes setting default(T) on a fresh wrapper.
 * Equality with a plain T compares Value only, while equality between two wrappers also compares
 * PreviousValue.
 */
namespace Evernote.Core.Entities {
    public struct StoryObject<T> {
        bool _initialized;
        public T Value { get; private set; }
        public T PreviousValue { get; private set; }

        public bool SetValue(T value) {
            if (!Equals(value, Value)) {
                PreviousValue = _initialized ? Value : value;
                _initialized = true;
                Value = value;
                return true;
            }
            return false;
        }

        public static bool operator ==(StoryObject<T> value, T value2) {
            return value.Equals(value2);
        }

        public static bool operator !=(StoryObject<T> value, T value2) {
            return !(value == value2);
        }

        public static implicit operator StoryObject<T>(T value) {
            var storyValue = new StoryObject<T>();
            storyValue.SetValue(value);
            return storyValue;
        }

        public static implicit operator T(StoryObject<T> value) {
            return value.Value;
        }

        public bool Equals(T value) {
            return Equals(value, Value);
        }

        public bool Equals(StoryObject<T> other) {
            return Equals(other.Value, Value) && Equals(other.PreviousValue, PreviousValue);
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) {
                return false;
            }
            if (obj.GetType() != typeof (StoryObject<T>)) {
                return false;
            }
            return Equals((StoryObject<T>) obj);
        }

        public override string ToString() {
            return Value.ToString();
        }

        public override int GetHashCode() {
            return Value.GetHashCode()*397 ^ PreviousValue.GetHashCode();
        }
    }
}
