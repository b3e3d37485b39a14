namespace LANMEMEX.ELD.Infrastructure
{
    /// <summary>
    /// An inclusive range of values, e.g. the odometer readings of a CMV over a day.
    /// </summary>
    public class Range<T>
    {
        public T Minimum { get; set; }

        public T Maximum { get; set; }

        public override string ToString()
        {
            return $"{Minimum} - {Maximum}";
        }
    }
}
