namespace PrivaTo.Rest.Controllers.DTO
{
    /// <summary>
    /// Wraps a single value so that it is returned as a JSON object with one property, Value, rather than as a bare value.
    /// </summary>
    public class ValueWrapper<T>
    {
        public ValueWrapper(T value)
        {
            Value = value;
        }

        public T Value { get; set; }
    }
}
