/*
 * Two WPF binding helpers for the sequence dialog. FS20Expression accepts only integers made of
 * the digits 1 to 4, and it enables or disables the dialog's button1 to match.
 * RepetitionToStringConverter turns a repetition count into a German display label.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;


namespace RGBMatrix
{
    public class FS20Expression : ValidationRule
    {
        SequenzDialog sequenzDialog; 
        public FS20Expression(SequenzDialog sequenzDialog)
        {
            this.sequenzDialog = sequenzDialog;
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            int i = 0;
            // The button state is set on every validation, so it follows the latest input; text
            // that isn't an integer fails before MatchesExpression runs.
            if (Int32.TryParse(value.ToString(), out i) && MatchesExpression(i))
            {
                sequenzDialog.button1.IsEnabled = true;

                return new ValidationResult(true, null);
            }
            else
            {
                sequenzDialog.button1.IsEnabled = false;
               
                return new ValidationResult(false,
                    "Der eingegeben HausCode oder Adresse darf nur Ziffern von 1-4 enthalten");
            }
        }
        private bool MatchesExpression(int value)
        {
            int length = value.ToString().Length;
            // Each pass checks the last digit, then drops it: 1423 checks 3, 2, 4, 1 and passes,
            // while 125 fails at 5; 0 and negatives fail because their remainder is below 1.
            for (int i = 0; i < length;
                value = (value - value % 10) / 10, i++)
            {
                if ((value % 10 > 4)|| (value % 10 <1))
                {
                    return false;
                }
            }
            return true;
        }
    }

    public class RepetitionToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
       object parameter, System.Globalization.CultureInfo culture)
        {
            int val = (int)value;
            // 0, 62 and 63 get fixed labels, and any other value is shown as a count, singular
            // only for 1.
            if (val == 0)
            {
                return "Unendlich";
            }
            else if (val == 62)
            {
                return "Ein Durchlauf";
            }
            else if (val == 63)
            {
                return "Für Timerzeit";
            }
            else if (val ==1)
            {
                return val.ToString() + " Durchlauf";
            }
            else
                return val.ToString() + " Durchläufe";
        }

        public object ConvertBack(object value, Type targetType,
     object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way conversion is supported.
            throw new NotSupportedException();
        }
    }

}
