/*
 * Plain field holder for a last-activity time and three integer counters.
 */
using System;

namespace MelteRa
{
    class SettingsInfo
    {
        public DateTime LastDayActivity;
        public int Num;
        public int BackUpMaxNum;
        public int DayAdSettingsUpdateNumCount;
    }
}
