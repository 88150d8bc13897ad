namespace CyneTra.Core.Info
{
    public enum CalculateFieldOperation
    {
        Equal, 
        Plus,
        Minus,
        Multiply,
        Divide,
        BaseMultiply
        

    }
}
