/*
 * Lists selectable geographic regions; AUTO is the zero default.
 */
namespace DraraNor
{
    public enum GeographicRegion
    {
        AUTO,
        US_EAST,
        US_WEST,
        EUROPE,
        AUSTRALIA,
        ASIA_PACIFIC,
        HONG_KONG
    }
}
