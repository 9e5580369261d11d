/*
 * Holds an in-game time, printed like 2y15d8h for year 2, day 15, hour 8.
 */
namespace Ixmezo
{
    [System.Serializable]
    public class WorldTime
    {
        public int _year;
        public int _day;
        public int _hour;

        public override string ToString()
        {
            return $"{_year.ToString()}y{_day.ToString()}d{_hour.ToString()}h";
        }
    }
}
