/*
 * Plain data row pairing a channel number with two decimal power values.
 */
namespace OP710_RT;

public class MeasurementRow
{
    public int ch { get; set; }
    public decimal powerAB { get; set; }
    public decimal powerBA { get; set; }
}
