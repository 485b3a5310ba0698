/*
 * Shows the admin feature tiles and runs the action tied to a clicked tile. The tile control is
 * filled for Feature.Admin with btnAction_Click as the click handler, and the clicked button's Tag
 * text is passed to ActionUtil.ExecuteAction.
 */
using GingerEx.Utilities;
using MahApps.Metro.Controls;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Effects;

namespace ValtaDex
{
    /// <summary>
    /// Interaction logic for O365Admin.xaml
    /// </summary>
    public partial class O365Admin : Page
    {
        List<GroupBox> gbControls = new List<GroupBox>();
        string selectedcategory = string.Empty;

        public O365Admin()
        {
            InitializeComponent();                                              
            ucAdmin.setTileControl(Feature.Admin, btnAction_Click);
            ucAdmin.LoadSlider();
        }                

        private void btnAction_Click(object sender, RoutedEventArgs e)
        {
            ActionUtil.ExecuteAction((sender as System.Windows.Controls.Button).Tag.ToString());
        }        
    }
}
