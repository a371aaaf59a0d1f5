namespace FennoRen.AspNetCore.Tools.DynamicGrid.Enums
{
    /// <summary>
    /// The numbers are explicit, so existing values must keep their codes when members are added.
    /// </summary>
    public enum FilterOperation
    {
        // عملیات مقایسه‌ای پایه
        Equals = 1,
        NotEquals = 2,

        // عملیات متنی
        Contains = 3,
        NotContains = 4,
        StartWith = 5,
        EndWith = 6,

        // عملیات عددی و تاریخ
        GreaterThan = 7,
        LessThan = 8,
        GreaterThanOrEqual = 9,
        LessThanOrEqual = 10,

        // عملیات مجموعه‌ای و بازه‌ای
        In = 11,
        Between = 12,
        NotIn = 13,

        // عملیات مقادیر خالی (Null)
        IsNull = 14,    // بررسی می‌کند که فیلد خالی باشد
        IsNotNull = 15, // بررسی می‌کند که فیلد پر باشد

        // عملیات لیستی و چندگانه
        IncludeAll = 16,
        IncludeAny = 17
    }
}
