/*
 * Shows and edits the mouse performance settings: the DPI sensitivity list, polling rate, LOD and
 * debounce. InitData fills the controls from Config.Configs.Param and selects the stored indices.
 * Each SelectionChanged handler writes the chosen index back into the same Param object. A text
 * box for typed DPI is filtered by PreviewTextInput, tidied by TextChanged and checked by KeyDown
 * and LostFocus, which limit it to 100–26000 before it is passed through Universal.Round with 100.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WelleTia.Common;
using System.Diagnostics;

namespace WelleTia
{
	/// <summary>
	/// PagePerformance.xaml 的交互逻辑
	/// </summary>
	public partial class PagePerformance : Page
	{
		/// <summary>
		/// Created on first access; every later access returns the same page.
		/// </summary>
		private static PagePerformance _instance;
		public static PagePerformance instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new PagePerformance();
				}
				return PagePerformance._instance;
			}
		}
		public PagePerformance()
		{
			this.InitializeComponent();
		}
		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			// The ENABLE payload is assigned to IsEnabled, so it must be a bool; the page then
			// reloads its values from config.
			CZNotification.Add("ENABLE", (dynamic obj) =>
			{
				IsEnabled = obj;
				InitData();
			});
			InitData();
			// Each tip resource is formatted with CRLF as its one argument, so a placeholder in
			// the text becomes a line break.
			Lbl_PollingRate_Tips.Content = string.Format(Application.Current.Resources["performance_rate_tips"] as string,
				"\r\n");
			Lbl_Debounce_Tips.Content = string.Format(Application.Current.Resources["performance_debounce_tips"] as string,
				"\r\n");
			Lbl_LOD_Tips.Content = string.Format(Application.Current.Resources["performance_lod_tips"] as string,
				"\r\n");
		}
		private int leave;
		private void InitData()
		{
			this.list_box.ItemsSource = JsonData.mouseSensities;
			// Setting the index raises list_box_SelectionChanged, which binds the slider to that
			// entry and writes the same index back.
			this.list_box.SelectedIndex = Config.Configs.Param.dpiIndex.ToObject<int>();
			// Clearing first stops items from doubling when the ENABLE notification runs InitData
			// again.
			this.cb_rate.Items.Clear();
			foreach (var item in Config.Configs.Param.grades)
			{
				this.cb_rate.Items.Add(item.ToString());
			}
			this.cb_rate.SelectedIndex = Config.Configs.Param.rateIndex.ToObject<int>();
			this.cb_lod.Items.Clear();
			foreach (var item in Config.Configs.Param.lod)
			{
				this.cb_lod.Items.Add(item.ToString());
			}
			// A missing lodIndex defaults to 0, and a missing debounceIndex defaults to 3; the
			// default is stored in config before it is selected.
			if (Config.Configs.Param.lodIndex == null)
			{
				Config.Configs.Param.lodIndex = 0;
			}
			this.cb_lod.SelectedIndex = Config.Configs.Param.lodIndex.ToObject<int>();
			this.cb_debounce.Items.Clear();
			foreach (var item in Config.Configs.Param.debounce)
			{
				this.cb_debounce.Items.Add(item.ToString());
			}
			if (Config.Configs.Param.debounceIndex == null)
			{
				Config.Configs.Param.debounceIndex = 3;
			}
			this.cb_debounce.SelectedIndex = Config.Configs.Param.debounceIndex.ToObject<int>();
		}

		private MouseSensity curSensity;

		private void ToggleButton_Checked(object sender, RoutedEventArgs e)
		{
			this.list_box.Visibility = Visibility.Collapsed;
			this.text_dpi.Visibility = Visibility.Visible;
		}

		private void ToggleButton_Unchecked(object sender, RoutedEventArgs e)
		{
			this.list_box.Visibility = Visibility.Visible;
			this.text_dpi.Visibility = Visibility.Collapsed;
		}

		private void cb_rate_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Requiring an added item skips events that only remove a selection, such as
			// Items.Clear in InitData, so an index of -1 is not saved.
			if (e.AddedItems.Count > 0)
			{
				Config.Configs.Param.rateIndex = cb_rate.SelectedIndex;
			}
		}

		private void cb_lod_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems.Count > 0)
			{
				Config.Configs.Param.lodIndex = cb_lod.SelectedIndex;
			}
		}

		private void cb_debounce_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems.Count > 0)
			{
				Config.Configs.Param.debounceIndex = cb_debounce.SelectedIndex;
			}
		}

		private void list_box_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems.Count > 0)
			{
				var item = (MouseSensity)e.AddedItems[0];
				curSensity = item;
				// The slider is bound to the chosen MouseSensity entry.
				this.dpi_slider.DataContext = item;
				Config.Configs.Param.dpiIndex = list_box.SelectedIndex;
			}
		}

		private void Mouse_Property_Click(object sender, RoutedEventArgs e)
		{
			// Opens the Windows mouse properties control panel.
			Process.Start("RunDLL32.exe", "shell32.dll,Control_RunDLL main.cpl @0");
		}

		private void Txt_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
			{
				TextBox tb = (TextBox)sender;
				SetTextValue(tb, true);
			}
		}

		private void Txt_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			// Rejects any typed text that is not a number, such as letters.
			if (!Int16.TryParse(e.Text, out short result))
				e.Handled = true;
		}

		private void Txt_TextChanged(object sender, TextChangedEventArgs e)
		{
			TextBox tb = (TextBox)sender;
			tb.Text = tb.Text.Replace(" ", "");
			// Replacing Text resets the caret, so it is moved back to the end.
			tb.Select(tb.Text.Length, 0);
			SetTextValue(tb);
		}

		/// <summary>
		/// While typing, only in-range values reach the slider: "1500" sets 1500, but "50" changes
		/// nothing until Enter, which clamps it to 100. On Enter the clamped value also goes
		/// through Universal.Round.
		/// </summary>
		private void SetTextValue(TextBox tb, bool isEnter = false)
		{
			int val = 100;
			if (tb.Text.Length != 0)
			{
				try
				{
					val = int.Parse(tb.Text.Trim());
				}
				catch (Exception)
				{
					// Text that fails to parse, for example a number too large for int, falls back
					// to 100.
					val = 100;
				}
			}
			else
			{
				// Empty text is replaced with 100 only on Enter.
				if (isEnter)
				{
					dpi_slider.Value = val;
					tb.Text = val.ToString();
				}
				return;
			}
			if (val < 100)
			{
				val = 100;
			}
			else if (val > 26000)
			{
				val = 26000;
			}
			else
			{
				if (!isEnter)
				{
					dpi_slider.Value = val;
					tb.Text = val.ToString();
				}
			}
			if (isEnter)
			{
				val = WelleTia.Common.Universal.Round(val, 100);
				dpi_slider.Value = val;
				tb.Text = val.ToString();
			}
		}

		/// <summary>
		/// Leaving the box applies the same limits: empty or below 100 gives "100", above 26000
		/// gives "26000", and any other value is rounded.
		/// </summary>
		private void Txt_LostFocus(object sender, RoutedEventArgs e)
		{
			TextBox tb = (TextBox)sender;
			if (tb.Text.Length == 0)
			{
				tb.Text = "100";
			}
			else if (int.Parse(tb.Text) > 26000)
			{
				tb.Text = "26000";
			}
			else if (int.Parse(tb.Text) < 100)
			{
				tb.Text = "100";
			}
			else
			{
				tb.Text = Universal.Round(int.Parse(tb.Text), 100).ToString();
			}
		}
	}
}
