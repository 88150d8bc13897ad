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
        Addition = Plus,
        Assignment = Equal,
        BaseDemandMultiplication = BaseMultiply,
        Multiplication = Multiply,
        NA = Equal,
        Replace = Equal,
        Scale = 13,
        Substraction = Minus,
        Subtract = 15,
        Unspecified = 16
    }
}
