/*
 * Builds a sound-settings panel that edits copies of the user's saved notification sounds in a
 * grid. Checking a row's name checkbox opens one shared popup of built-in sound names just below
 * that checkbox. From there the row can take a built-in name, or an imported .wav that is stored
 * under the local application data folder. The popup's Tag holds the checkbox that opened it, and
 * selectedCheckBox holds the row being edited. Most handlers close the popup and uncheck the
 * tagged checkbox, so only one row's popup is open at a time. Other handlers play a preview, step
 * a row's seconds within 0 to 100, and keep the master activeAll box in step with the rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Media;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using OBRETIX.Core;
using OBRETIX.Core.TO;
using WT.Util;
using OBRETIX.WPFApp.Util;
using MessageBox = System.Windows.MessageBox;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using SystemParameters = System.Windows.SystemParameters;

namespace OBRETIX.WPFApp.UserControls
{
    /// <summary>
    /// Interaction logic for SoundsUserControl.xaml
    /// </summary> 
    public partial class SoundsUserControl : UserControl
    {
        private Factory wtFactory;
        /// <summary>
        /// Row checkbox that last opened the popup. It is never cleared, so a later list selection
        /// still applies to that row.
        /// </summary>
        private CheckBox selectedCheckBox;

        /// <summary>
        /// Player of the last preview, kept so the next preview can stop it first; null until a
        /// preview plays.
        /// </summary>
        private SoundPlayer notificationSound;

        public SoundsUserControl(Factory wtFactory)
        {
            try
            {
                InitializeComponent();
                this.wtFactory = wtFactory;
                this.DataContext = this.wtFactory;

                // Like the shortcut panel, this holds new Sound objects, so the saved
                // UserOptions.Sounds are left untouched by edits.
                this.wtFactory.ListSoundsTemp = new List<Sound>();
                foreach (var s in this.wtFactory.UserOptions.Sounds)
                {
                    this.wtFactory.ListSoundsTemp.Add(new Sound(s.Rule, s.Description, s.Seconds, s.Index, s.File, s.IsActive, s.HasSeconds, s.IsCustom, s.FileCustom));
                }
                // Bound explicitly to the copies, because DataContext was set before this list
                // existed.
                soundsDataGrid.ItemsSource = this.wtFactory.ListSoundsTemp;
              
                // Only the master box follows AllowSounds; each row keeps its saved IsActive.
                if (this.wtFactory.UserOptions.AllowSounds)
                {
                    activeAll.IsChecked = true;
                }
                else
                {
                    activeAll.IsChecked = false;
                }

                notificationSound = null;
                 
            }
            catch (Exception e)
            {
                // Failures are logged under this type and method name and are not rethrown.
                this.wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), e);
            }
        }

        private void soundsNameListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Nothing happens until a row checkbox has opened the popup at least once.
                if (selectedCheckBox != null )
                {
                    selectedCheckBox.IsChecked = false;
                    interfacePopup.IsOpen = false;
                    var textBlock = ToolBox.GetVisualChild<TextBlock>(selectedCheckBox);
                    if (soundsNameListBox.SelectedIndex != -1)
                    {
                        // A built-in choice: the ListBoxItem's text becomes File, and the custom
                        // flag and custom name are cleared.
                        string sound = ((ListBoxItem)soundsNameListBox.SelectedItem).Content.ToString();
                        Sound s = (Sound)selectedCheckBox.DataContext;
                        if (s != null)
                        {
                            s.IsCustom = false;
                            s.File = sound;
                            s.FileCustom = string.Empty;
                        }
                        // Clearing the selection lets the same name be picked again later. This
                        // also raises the handler once more with index -1, and that call only
                        // unchecks the box and closes the popup.
                        soundsNameListBox.SelectedIndex = -1;
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void soundNameCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox cb = ToolBox.GetVisualParentByType((FrameworkElement)sender, typeof(CheckBox)) as CheckBox;
                if (cb != null)
                {
                    selectedCheckBox = cb;
                    // The popup is placed at the checkbox's top-left screen point, 25 units lower.
                    Point point = cb.PointToScreen(new Point(0, 0));
                    interfacePopup.HorizontalOffset = point.X;
                    interfacePopup.VerticalOffset = point.Y + 25;
                    // If the popup's 440 units of height would run past the work area, its height
                    // shrinks to the space left. Example: a work area 900 high with offset 600
                    // gives height 300, while offset 400 leaves the height unchanged.
                    if (440 > SystemParameters.WorkArea.Height - interfacePopup.VerticalOffset)
                    {
                        interfacePopup.Height = SystemParameters.WorkArea.Height - interfacePopup.VerticalOffset;
                    }
                    // Unchecks the row that opened the popup before. The new checkbox is tagged
                    // only after that, and IsOpen is set last so the popup ends open for it.
                    if (interfacePopup.Tag != null && interfacePopup.Tag is CheckBox)
                    {
                        (interfacePopup.Tag as CheckBox).IsChecked = false;
                    }
                    interfacePopup.Tag = cb;
                    interfacePopup.IsOpen = true;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void soundNameCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                interfacePopup.IsOpen = false;
                // Setting IsChecked to false on a box that is already unchecked changes nothing
                // and raises no further Unchecked event.
                if (interfacePopup.Tag != null && interfacePopup.Tag is CheckBox)
                {
                    (interfacePopup.Tag as CheckBox).IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void activeAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (activeAll.IsChecked == true)
                {
                    foreach (var sound in soundsDataGrid.Items)
                    {
                        (sound as Sound).IsActive = true;
                    }
                    // Both branches close the popup, so a bulk change never leaves the name list
                    // open.
                    interfacePopup.IsOpen = false;
                    if (interfacePopup.Tag != null && interfacePopup.Tag is CheckBox)
                    {
                        (interfacePopup.Tag as CheckBox).IsChecked = false;
                    }
                }
                else
                {
                    foreach (var sound in soundsDataGrid.Items)
                    {
                        (sound as Sound).IsActive = false;
                    }
                    interfacePopup.IsOpen = false;
                    if (interfacePopup.Tag != null && interfacePopup.Tag is CheckBox)
                    {
                        (interfacePopup.Tag as CheckBox).IsChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            { 
                // Checked when at least one sound is active. An empty list counts as all active,
                // so it ends checked.
                if (wtFactory.ListSoundsTemp.Where(l => l.IsActive == true).Count() == wtFactory.ListSoundsTemp.Count)
                {
                    activeAll.IsChecked = true;
                }
                else if (wtFactory.ListSoundsTemp.Where(l => l.IsActive == true).Count() > 0)
                {
                    activeAll.IsChecked = true;
                }
                else
                {
                    activeAll.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unchecked only when every sound is inactive, and also for an empty list.
                if (wtFactory.ListSoundsTemp.Where(l => l.IsActive == false).Count() == wtFactory.ListSoundsTemp.Count)
                {
                    activeAll.IsChecked = false;
                }
                else if (wtFactory.ListSoundsTemp.Where(l => l.IsActive == false).Count() > 0)
                {
                    activeAll.IsChecked = true;
                }
                else
                {
                    activeAll.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Preview: the clicked image's DataContext is the row's Sound.
                var sound = (Sound)((Image)sender).DataContext;
                if (sound != null)
                {
                    // Any preview still playing stops before the next one starts.
                    if (notificationSound != null)
                    {
                        notificationSound.Stop();
                    }

                    // A custom sound plays from its stored path only if that file still exists. A
                    // built-in sound is looked up by name through Util.GetSound.
                    if (sound.IsCustom)
                    {
                        if (System.IO.File.Exists(sound.File))
                        {
                            notificationSound = new SoundPlayer(sound.File);
                        }
                    }
                    else
                    {
                        notificationSound = OBRETIX.WPFApp.Util.Util.GetSound(sound.File);
                    }

                    if (notificationSound != null)
                    {
                        // SoundPlayer.Play returns at once and plays on another thread, so the UI
                        // does not wait for the sound to end.
                        notificationSound.Play();
                    }
                }
                interfacePopup.IsOpen = false;
                if (interfacePopup.Tag != null && interfacePopup.Tag is CheckBox)
                {
                    (interfacePopup.Tag as CheckBox).IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                interfacePopup.IsOpen = false;
                if (interfacePopup.Tag != null && interfacePopup.Tag is CheckBox)
                {
                    (interfacePopup.Tag as CheckBox).IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }


        private void Image_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var currentFolder = System.Reflection.Assembly.GetExecutingAssembly().Location;
                var folder = "";

                var localData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // Imported files are kept in AldaTro\Sound under the local application data
                // folder.
                folder = string.Format(@"{0}\AldaTro", localData);

                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Multiselect = false;
                // The filter lists only .wav files, but the check below still tests the chosen
                // name.
                dlg.Filter = "Audio Files|*.wav";
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                var filename = string.Empty;
                if (dlg.ShowDialog() == true)
                {
                    // IndexOf is ordinal and case-insensitive, and it matches ".wav" anywhere in
                    // the path.
                    if (dlg.FileName.IndexOf(".wav", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        //Se checkea cuántos archivos hay en Sound
                        var fullName = dlg.FileName;
                        // The file's own name is the text after the last backslash.
                        var fileName = fullName.Split('\\')[fullName.Split('\\').Length - 1];
                        var copyPath = string.Format(@"{0}\Sound\{1}", folder, fileName);
                        System.IO.FileInfo[] fileNames = null;
                        // A folder created here leaves fileNames null, which selects Sound1.wav
                        // below. In an existing folder, GetFiles also counts files in its
                        // subfolders.
                        if (!System.IO.Directory.Exists(folder + @"\Sound"))
                        {
                            System.IO.Directory.CreateDirectory(folder + @"\Sound");
                        }
                        else
                        {
                            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(folder + @"\Sound");
                            fileNames = di.GetFiles("*.*", System.IO.SearchOption.AllDirectories);
                        }

                        var storedFileName = string.Empty;
                        if (fileNames != null)
                        {
                            // N starts at the count plus one and skips names already taken, so 3
                            // files already in Sound gives Sound4.wav. A newly created folder gives Sound1.wav.
                            var number = fileNames.Length + 1;
                            while (System.IO.File.Exists(string.Format(@"{0}\Sound\Sound{1}.wav", folder, number)))
                            {
                                number++;
                            }
                            storedFileName = "Sound" + number.ToString() + ".wav";
                        }
                        else
                        {
                            storedFileName = "Sound1.wav";
                        }
                        // Copies without overwriting, then renames the copy to SoundN.wav. If
                        // Sound already has a file with the picked name, Copy throws IOException,
                        // the catch logs it, and the row is left unchanged.
                        System.IO.File.Copy(fullName, copyPath, false);
                        System.IO.File.Move(copyPath, string.Format(@"{0}\Sound\{1}", folder, storedFileName));

                        // The row switches to custom only after the file has been stored.
                        var row = (Sound)((Image)sender).DataContext;

                        if (row != null)
                        {
                            row.IsCustom = true;
                            row.File = string.Format(@"{0}\Sound\{1}", folder, storedFileName);
                            // The display name keeps only letters, digits, dots and underscores.
                            // For example, My Alarm (1).wav becomes MyAlarm1.wav.
                            row.FileCustom = RemoveSpecialChars(fileName.Trim());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void oddUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender != null && sender is Image && (((Image)sender).DataContext is Sound))
                {
                    Sound sound = (Sound)(((Image)sender).DataContext );
                    // Up arrow: Seconds rises by one and stays at 100 once it gets there.
                    if (sound.Seconds < 100)
                    {
                        sound.Seconds = sound.Seconds + 1;
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        private void oddDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender != null && sender is Image && (((Image)sender).DataContext is Sound))
                {
                    Sound sound = (Sound)(((Image)sender).DataContext);
                    // Down arrow: Seconds falls by one and never goes below 0.
                    if (sound.Seconds > 0)
                    {
                        sound.Seconds = sound.Seconds - 1;
                    }
                }
            }
            catch (Exception ex)
            {
                wtFactory.Logger.SetLogFunc(MethodBase.GetCurrentMethod().ReflectedType.FullName.ToString() + " " + MethodBase.GetCurrentMethod().Name.ToString(), ex);
            }
        }

        /// <summary>
        /// Removes every character other than ASCII letters, digits, dot and underscore. A null
        /// input makes Regex.Replace throw ArgumentNullException.
        /// </summary>
        public string RemoveSpecialChars(string input)
        {
            return System.Text.RegularExpressions.Regex.Replace(input, @"[^0-9a-zA-Z\._]", "");
        }

    }
}
