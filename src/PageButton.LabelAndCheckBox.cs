/*
 * Handles two page events: a label click passes true to the optional jump callback, and a checkbox
 * click saves its checked state to the shared config, then calls interchange.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json;
using WelleTia.Common;


namespace WelleTia
{
    /// <summary>
    /// PageButton.xaml 的交互逻辑
    /// </summary>
    public partial class PageButton : Page
    {
       
        private void Label_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Does nothing when no jump callback is assigned.
            jump_action?.Invoke(true);
        }

        private void CheckBoxChange_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            // Assumes a checked or unchecked box, because Value throws when IsChecked is null.
            Common.Config.Configs.Param.interchange = checkBox.IsChecked.Value;
            interchange();
        }
    }
}
