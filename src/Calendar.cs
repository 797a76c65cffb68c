/*
 * Checks the local clock against two fixed month-and-day windows, and the Christmas window runs
 * across the year boundary. Current ORs together the matching Holiday flags, so both flags can be
 * set at once.
 */
using System;

public static class Calendar
{
    public static bool Halloween()
    {
        var now = DateTime.Now;
        return
            (now.Month == 10 && now.Day >= 26)
            || ((now.Month == 11) && now.Day <= 1);
    }

    public static bool Christmas()
    {
        var now = DateTime.Now;
        return
            (now.Month == 12 && now.Day >= 21)
            || ((now.Month == 1) && now.Day <= 10);
    }

    public static Holiday Current()
    {
        var res = Holiday.None;
        if (Halloween())
            res |= Holiday.Halloween;
        if (Christmas())
            res |= Holiday.Christmas;
        return res;
    }
}
