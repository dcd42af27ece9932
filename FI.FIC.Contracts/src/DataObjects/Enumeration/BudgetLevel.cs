namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// A user's rights in the budget module, stored as a number in the user's settings (Full is the default a new user gets).
    /// </summary>
    public enum BudgetLevel
    {
        Prohibited,
        Full,
        BudgetSecAdmin,
        BudgetCenterAdmin,
    }
}
