using System.Windows;
using System.Windows.Controls;

namespace ValtaDex
{
    /// <summary>
    /// Interaction logic for UCCalendar.xaml
    /// </summary>
    public partial class UCCalendar : UserControl
    {
        /// <summary>
        /// Builds the calendar control from its XAML; no other logic here.
        /// </summary>
        public UCCalendar()
        {
            InitializeComponent();
        }
    }
}
