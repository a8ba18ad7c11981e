/*
 * A named menu entry that raises IsActiveChanged with the new value whenever its active flag
 * actually changes.
 */
using System;

namespace Most.UI.Model
{
    public class MenuItemModel
    {
        public string Name;

        private bool isActive;
        public bool IsActive
        {
            get => isActive;
            set
            {
                if (isActive != value)
                {
                    isActive = value;
                    // The field is set before the event fires, so handlers already read the new
                    // value through IsActive.
                    IsActiveChanged?.Invoke(this, value);
                }
            }
        }
        public event EventHandler<bool> IsActiveChanged;
    }
}
