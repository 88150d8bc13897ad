namespace CyneTra.Core.Info
{
    public enum CalculateFieldOperation
    {
        Equal,
        Plus,
        Minus,
        multiply = Multiply,
        Multiply = 3,
        divide = Divide,
        Divide = 4,
        BaseMultiply,
        Add = 6,
        Addition = 7,
        Assignment = 8,
        BaseDemandMultiplication = 9,
        Multiplication = 10,
        NA = 11,
        Replace = 12,
        Scale = 13,
        Substraction = 14,
        Subtract = 15,
        Unspecified = 16
    }
}
