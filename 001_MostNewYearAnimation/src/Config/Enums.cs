using System;

namespace Most.NewYearAnimation.Config
{
    /// <summary>
    /// The values are implicit, 0 to 4. Reordering the members changes any stored numeric value.
    /// </summary>
    public enum BucketShape
    {
        Rectangle,     // Прямоугольный 
        Trapezoid,     // Трапециевидный
        Rounded,       // Со скруглёнными углами
        Curved,        // Выгнутый (как чаша)
        Mountain       // В форме горки
    }

    /// <summary>
    /// Тип техники на выходе
    /// </summary>

    public enum SnowPlowVehicleType
    {
        /// <summary>
        /// Tank is value 0, so an unassigned SnowPlowVehicleType field reads as Tank.
        /// </summary>
        Tank,
        Ship
    }

    /// <summary>
    /// Типы вибраций
    /// </summary>
    public enum VibrationType
    {
        Horizontal,     // По горизонтали
        Vertical,       // По вертикали
        Circular,       // По кругу
        Random,         // Случайная
        Complex,        // Комбинированная
        Earthquake,     // Сильная тряска
        EngineRumble,   // Вибрация двигателя
        Bumpy           // Ухабистая дорога (редкие сильные толчки)
    }
}
