/*
 * Holds the shared constants for folder date patterns, list sort orders and the choice of date,
 * plus repalceDateFormat, which ADSReceiver uses to turn a header date into a folder name.
 */
using System;

namespace kr.go.ads.client
{
    public class ADSUtils
    {
        public static readonly int LEFT = 0;

        public static readonly int RIGHT = 1;

        public static readonly String YYYYMMDD = "YYYYMMDD" ;

        public static readonly String YYMMDD = "YYMMDD";

        public static readonly String YYYYMM = "YYYYMM";

        public static readonly String YYMM = "YYMM";

        public static readonly String YYYY = "YYYY";

        /// <summary>
        /// Sort order codes understood by ReceiveDatas.getReceiveDatas(int).
        /// </summary>
        public static readonly int MAKE_ASC = 0;
        public static readonly int MAKE_DESC = 1;
        public static readonly int FILE_ASC = 2;
        public static readonly int UPDATE_ASC = 3;

        /// <summary>
        /// Values for ADSReceiver.setUsingDate: MAKE_DATE names folders by the header's creation
        /// date, FILE_DATE by its file date.
        /// </summary>
        public static readonly int MAKE_DATE = 0;
        public static readonly int FILE_DATE = 1;


        public static String repalceDateFormat(String date, String date_format)
        {
            // Fills the tokens in date_format from date, choosing the layout by length. YYYY is
            // replaced before YY, so a four-letter token is not read as two two-letter ones, and
            // only upper-case MM counts as a month.
            String new_format = date_format;
            // A six-character date that starts with 20 is read as year and month, with the day set
            // to 01.
            if (date.Length == 6 && date.StartsWith("20"))
            {
                
                new_format = new_format.Replace("YYYY", date.Substring(0, 4));
                new_format = new_format.Replace("yyyy", date.Substring(0, 4));
                new_format = new_format.Replace("YY", date.Substring(2, 2));
                new_format = new_format.Replace("yy", date.Substring(2, 2));
                new_format = new_format.Replace("MM", date.Substring(4, 2));

                new_format = new_format.Replace("DD", "01");
                new_format = new_format.Replace("dd", "01");

            }
            else if (date.Length == 8)
            {
                // An eight-character date splits into year, month and day; pattern YYYYMM gives
                // its first six characters.
                new_format = new_format.Replace("YYYY", date.Substring(0, 4));
                new_format = new_format.Replace("yyyy", date.Substring(0, 4));
                new_format = new_format.Replace("YY", date.Substring(2, 2));
                new_format = new_format.Replace("yy", date.Substring(2, 2));
                new_format = new_format.Replace("MM", date.Substring(4, 2));
                new_format = new_format.Replace("DD", date.Substring(6));
                new_format = new_format.Replace("dd", date.Substring(6));
            }
            else if (date.Length == 6)
            {
                // Any other six-character date is a two-digit year, month and day, with 20
                // prefixed for YYYY.
                new_format = new_format.Replace("YYYY", "20" + date.Substring(0, 2));
                new_format = new_format.Replace("yyyy", "20" + date.Substring(0, 2));
                new_format = new_format.Replace("YY", date.Substring(0, 2));
                new_format = new_format.Replace("yy", date.Substring(0, 2));
                new_format = new_format.Replace("MM", date.Substring(2, 2));
                new_format = new_format.Replace("DD", date.Substring(4));
                new_format = new_format.Replace("dd", date.Substring(4));
            }
            else
            {
                // A date of any other length cannot be split, so only whole-date tokens take the
                // raw date and smaller tokens stay as written.
                new_format = new_format.Replace("YYYYMMDD", date);
                new_format = new_format.Replace("yyyyMMdd", date);
                new_format = new_format.Replace("YYMMDD", date);
                new_format = new_format.Replace("yyMMdd", date);
            }
            return new_format;
        }
    }
}
