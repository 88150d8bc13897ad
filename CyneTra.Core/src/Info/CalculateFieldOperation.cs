/*
 * Lists the arithmetic operations with many aliases sharing values: Replace, Assignment and NA
 * equal Equal (0), Addition is Plus (1), and Multiplication is Multiply (3).
 */
namespace CyneTra.Core.Info
{
    public enum CalculateFieldOperation
    {
        Replace = Equal,
        Plus,
        Minus,
        multiply = Multiply,
        divide = Divide,
        Divide = 4,
        BaseMultiply,
        Add = 6,
        Addition = Plus,
        Multiply = 3,
        Assignment = Equal,
        BaseDemandMultiplication = BaseMultiply,
        Multiplication = Multiply,
        NA = Equal,
        Equal = 0,
        Scale = 13,
        Substraction = Minus,
        Subtract = 15,
        Unspecified = 16
    }
}
