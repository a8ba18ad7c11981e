/*
 * A label paired with a value that raises property-change notifications and compares by content.
 * Labels match case-insensitively using the invariant culture, and values match by the default
 * equality comparer.
 */
using System;
using System.Collections.Generic;
using Talritra.Application.ViewModel;

namespace Most.UI.Helpers.Classes
{
    public class LabelledValue<T> : PropertyChangedBase, IEquatable<LabelledValue<T>>
    {
        #region Data
        private string _label;
        private T _value;
        #endregion

        #region Properties
        public string Label
        {
            get { return _label; }
            set { SetAndNotify(ref _label, value); }
        }

        public T Value
        {
            get { return _value; }
            set { SetAndNotify(ref _value, value); }
        }
        #endregion

        #region Constructor
        public LabelledValue(string label, T value)
        {
            _label = label;
            _value = value;
        }
        #endregion

        #region Functions
        public bool Equals(LabelledValue<T> other)
        {
            // The same instance is equal to itself; a null other is never equal.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (ReferenceEquals(other, null))
            {
                return false;
            }

            // Example: ("Auto", 1) equals ("AUTO", 1) but not ("Auto", 2).
            return string.Equals(Label, other.Label, StringComparison.InvariantCultureIgnoreCase) &&
                EqualityComparer<T>.Default.Equals(Value, other.Value);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as LabelledValue<T>);
        }

        public override int GetHashCode()
        {
            int hash = 17;

            if (Label != null)
            {
                // Uses the same case-insensitive comparer as Equals, so equal objects hash alike.
                // A null label or value is left out rather than added.
                hash = hash * 23 + StringComparer.InvariantCultureIgnoreCase.GetHashCode(Label);
            }

            if (Value != null)
            {
                hash = hash * 23 + Value.GetHashCode();
            }

            return hash;
        }

        public override string ToString()
        {
            // Lists and combo boxes that call ToString show only the label.
            return Label;
        }

        #endregion
    }
}
