/*
 * Turns a DateTime into SQL date text of the form day, three-letter month, year and time with
 * fixed milliseconds, and defines the text used for an empty date.
 */
using System;

namespace BillQuickCE2009
{
    static class mdlDateConversion
    {
        //Converts a date from MS CE format to a valid SQL date string
        public static string gf_SQLDateValue(DateTime dDate)
        {
            string sDay = dDate.Day.ToString();
            string sMonth = dDate.Month.ToString();
            string sYear = dDate.Year.ToString();
            string sHour = dDate.Hour.ToString();
            string sMinute = dDate.Minute.ToString();
            string sSecond = dDate.Second.ToString();
            string sMonthDesc = null;


            // Each time and date part of one digit gets a leading zero; the year is never padded.
            if (sSecond.Length == 1)
            {
                sSecond = "0" + sSecond;
            }

            if (sMinute.Length == 1)
            {
                sMinute = "0" + sMinute;
            }

            if (sHour.Length == 1)
            {
                sHour = "0" + sHour;
            }

            if (sDay.Length == 1)
            {
                sDay = "0" + sDay;
            }

            if (sMonth.Length == 1)
            {
                sMonth = "0" + sMonth;
            }

            // A DateTime month is always 1 to 12, so one case always sets sMonthDesc.
            switch (dDate.Month)
            {
                case 1:
                    sMonthDesc = "JAN";
                    break;
                case 2:
                    sMonthDesc = "FEB";
                    break;
                case 3:
                    sMonthDesc = "MAR";
                    break;
                case 4:
                    sMonthDesc = "APR";
                    break;
                case 5:
                    sMonthDesc = "MAY";
                    break;
                case 6:
                    sMonthDesc = "JUN";
                    break;
                case 7:
                    sMonthDesc = "JUL";
                    break;
                case 8:
                    sMonthDesc = "AUG";
                    break;
                case 9:
                    sMonthDesc = "SEP";
                    break;
                case 10:
                    sMonthDesc = "OCT";
                    break;
                case 11:
                    sMonthDesc = "NOV";
                    break;
                case 12:
                    sMonthDesc = "DEC";
                    break;
            }


            // Example: 5 March 2009 at 14:07:03 gives "05 MAR 2009 14:07:03:000", with
            // milliseconds always written as 000. DateTime.MinValue gives exactly NULLDATE, since
            // year 1 stays unpadded.
            return sDay + " " + sMonthDesc + " " + sYear + " " + sHour + ":" + sMinute + ":" + sSecond + ":000";
        }




        //defines what NULL date should look in SQL query format
        public const string NULLDATE = "01 JAN 1 00:00:00:000";
    }
}
