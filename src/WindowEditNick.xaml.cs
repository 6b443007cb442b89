/*
 * Lists the player*.sav profiles in a game folder's Savegame directory, reads two nickname fields
 * and a money value out of the selected file, and writes edited values back in place. Each
 * nickname character sits in a two-byte slot, with the character first and a second byte after it.
 * The first name lives at offsets 4 to 65, and the second name starts at 100. The second name has
 * two layouts: up to 18 characters with a 32-bit money value at 136, or up to 50 characters that
 * run over 136 and, past the 21st, resume at 146 after four marker bytes. profileFiles and the
 * list items share indexes, so SelectedIndex addresses the file on both the read and the save
 * path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace FlatOut_Tools
{
    public partial class WindowEditNick : Window
    {
        /// <summary>
        /// Filled in the same loop as listProfs, so list position i names profileFiles[i]; read and
        /// save both index it with SelectedIndex.
        /// </summary>
        private FileInfo[] profileFiles;
        private DirectoryInfo s_dir;
        /// <summary>
        /// Money from the last read or save; a rejected money entry puts this value back in the
        /// box.
        /// </summary>
        private int Money_val = 0;
        /// <summary>
        /// Set by a completed read and cleared only when the selection becomes -1; it tells the
        /// layout checkbox whether to read again.
        /// </summary>
        private bool isProfileRead = false;

        /// <summary>
        /// With this constructor no folder is set, so the profile list stays empty.
        /// </summary>
        public WindowEditNick()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// path is the game folder. The list shows file names only, while the FileInfo for each
        /// entry stays in profileFiles.
        /// </summary>
        public WindowEditNick(string path)
        {
            this.InitializeComponent();
            // GetFiles throws if the Savegame folder is missing, so the list is filled only when
            // it exists, as the refresh handler does.
            s_dir = new DirectoryInfo(path + @"\Savegame");
            if (s_dir.Exists)
            {
                profileFiles = s_dir.GetFiles("player*.sav");
                foreach (FileInfo file in this.profileFiles)
                {
                    listProfs.Items.Add(file.Name);
                }
            }
        }

        private void listProfs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 after a refresh clears the list, and reading or saving then has
            // no file to address.
            if (listProfs.SelectedIndex == -1)
            {
                buttonReadProf.IsEnabled = false;
                this.buttonModifyNick.IsEnabled = false;
                textOut_nick1.IsReadOnly = true;
                textOut_nick2.IsReadOnly = true;
                isProfileRead = false;
            }
            else
            {
                // A real selection enables reading; the modify button stays off until a read has
                // filled the boxes.
                buttonReadProf.IsEnabled = true;
                textOut_nick1.IsReadOnly = false;
                textOut_nick2.IsReadOnly = false;
            }
        }

        /// <summary>
        /// A click does nothing here. Saving reads IsChecked to decide whether the byte after each
        /// '#' or digit of the second name is 3 or 0.
        /// </summary>
        private void check_hide_c_Click(object sender, RoutedEventArgs e)
        {
        }

        private void check_more18s_Click(object sender, RoutedEventArgs e)
        {
            // After a read the profile is read again, so it is shown in the layout just chosen.
            if (this.isProfileRead)
            {
                this.buttonReadProf_Click(sender, e);
            }
        }

        private void textOut_nick1_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.label_RemainsSymbols_1.Visibility = Visibility.Visible;
            // Remaining is 31 minus the length and goes negative past the limit, e.g. 35
            // characters shows -4; saving stores only the first 31 bytes.
            this.label_RemainsSymbols_1.Content = string.Format("Всего символов: {0} из 31, осталось: {1}", this.textOut_nick1.Text.Length, (31 - this.textOut_nick1.Text.Length).ToString());
        }

        private void textOut_nick2_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.label_RemainsSymbols_2.Visibility = Visibility.Visible;
            this.label_RemainsSymbols_2.Content = string.Format("Всего символов: {0} из 50, осталось: {1}", this.textOut_nick2.Text.Length, (50 - this.textOut_nick2.Text.Length).ToString());

            // Past 18 characters the bytes from offset 136 hold name characters instead of money,
            // so the money box and its copy button are turned off; saving picks the layout by the
            // encoded length.
            if (this.textOut_nick2.Text.Length > 18)
            {
                this.textMoney.IsEnabled = false;
                this.bc5.IsEnabled = false;
            }
            else
            {
                this.textMoney.IsEnabled = true;
                this.bc5.IsEnabled = true;
            }
        }

        /// <summary>
        /// Clipboard calls can throw while another process holds the clipboard, and any failure
        /// ends in the same error box; bc2 to bc5 do the same for the second name, both hex strings
        /// and the money.
        /// </summary>
        private void bc1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Clipboard.Clear();
                Clipboard.SetText(this.textOut_nick1.Text);
            }
            catch
            {
                System.Windows.MessageBox.Show("Произошла ошибка при копировании текста в буфер обмена", "FO2 Tools", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void bc2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Clipboard.Clear();
                Clipboard.SetText(this.textOut_nick2.Text);
            }
            catch
            {
                System.Windows.MessageBox.Show("Произошла ошибка при копировании текста в буфер обмена", "FO2 Tools", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void bc3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Clipboard.Clear();
                Clipboard.SetText(this.textNick_HEX1.Text);
            }
            catch
            {
                System.Windows.MessageBox.Show("Произошла ошибка при копировании текста в буфер обмена", "FO2 Tools", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void bc4_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Clipboard.Clear();
                Clipboard.SetText(this.textNick_HEX2.Text);
            }
            catch
            {
                System.Windows.MessageBox.Show("Произошла ошибка при копировании текста в буфер обмена", "FO2 Tools", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void bc5_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Clipboard.Clear();
                Clipboard.SetText(this.textMoney.Text);
            }
            catch
            {
                System.Windows.MessageBox.Show("Произошла ошибка при копировании текста в буфер обмена", "FO2 Tools", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void buttonReadProf_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is at least 0 here, since the read button is enabled only for a real
            // selection.
            var profile = this.profileFiles[this.listProfs.SelectedIndex];
            // Slots a read leaves unfilled stay zero and are dropped later by RemoveEmptySymbols.
            var nick1 = new byte[31];
            var nick2 = new byte[54];

            // The hex boxes are appended to byte by byte below, so they start empty.
            this.textNick_HEX1.Text = null;
            this.textNick_HEX2.Text = null;
            this.textMoney.Text = null;

            // The reader stays open until Close below; a file shorter than the chosen layout makes
            // ReadByte throw EndOfStreamException.
            BinaryReader profileReader = new BinaryReader(profile.OpenRead());	// open readable/seekable stream

            byte current_byte = 0;
            for (int i1 = 0; i1 < 4; i1++)
            {
                profileReader.ReadByte();	// skip empty block [0-3]
            }

            // Offsets 4 to 65 hold 31 slots of two bytes. Only the first byte of each slot is
            // kept, and a zero adds no hex text, e.g. 'A','b' give "41 62".
            for (int i2 = 0; i2 < 31; i2++)
            {
                if ((current_byte = profileReader.ReadByte()) != '\0')
                {
                    nick1[i2] = current_byte;
                    this.textNick_HEX1.Text += string.Format("{0,1:X} ", nick1[i2]);
                }
                profileReader.ReadByte();
            }
            // 66 bytes are read so far; 34 more bring the stream to offset 100, where the second
            // name starts.
            for (int i3 = 0; i3 < 34; i3++)
            {
                profileReader.ReadByte();	// skip empty block by 100
            }

            // The checkbox, not the file data, chooses the layout. check_more18s_Click reads the
            // file again when the box changes.
            if (this.check_more18s.IsChecked.GetValueOrDefault())
            {
                // Slots 0 to 20 cover offsets 100 to 141.
                for (int i4 = 0; i4 < 21; i4++)
                {
                    if ((current_byte = profileReader.ReadByte()) != '\0')
                    {
                        nick2[i4] = current_byte;
                        this.textNick_HEX2.Text += string.Format("{0,1:X} ", nick2[i4]);
                    }
                    profileReader.ReadByte();
                }
                // Offsets 142 to 145 are the four bytes that saving sets to 1 for names longer
                // than 21.
                for (int i5 = 0; i5 < 4; i5++)		// skip next 4 bytes
                {
                    profileReader.ReadByte();
                }
                // Slots 21 to 49 follow from offset 146. Here the second byte is skipped only
                // after a non-zero character, so a zero character takes one byte, not two.
                for (int i6 = 21; i6 < 50; i6++)
                {
                    if ((current_byte = profileReader.ReadByte()) != '\0')
                    {
                        nick2[i6] = current_byte;
                        this.textNick_HEX2.Text += string.Format("{0,1:X} ", nick2[i6]);
                        profileReader.ReadByte();
                    }
                }
            }
            else
            {
                // Short layout: 18 slots at offsets 100 to 135, then the money value.
                for (int i7 = 0; i7 < 18; i7++)
                {
                    if ((current_byte = profileReader.ReadByte()) != '\0') 
                    {
                        nick2[i7] = current_byte;
                        this.textNick_HEX2.Text += string.Format("{0,1:X} ", nick2[i7]);
                    }
                    profileReader.ReadByte();
                }
                // ReadInt32 takes offsets 136 to 139 as a little-endian signed 32-bit value.
                this.Money_val = profileReader.ReadInt32();
                this.textMoney.Text = this.Money_val.ToString();
            }

            profileReader.Close();

            // Bytes are mapped to text with the platform default encoding; zero bytes become '\0'
            // and are removed.
            this.textOut_nick1.Text = this.RemoveEmptySymbols(Encoding.Default.GetString(nick1));
            this.textOut_nick2.Text = this.RemoveEmptySymbols(Encoding.Default.GetString(nick2));  
            // Each hex entry was appended with a trailing space; TrimEnd removes the last one.
            this.textNick_HEX1.Text = this.textNick_HEX1.Text.TrimEnd();
            this.textNick_HEX2.Text = this.textNick_HEX2.Text.TrimEnd();
            // Only a completed read enables saving and the copy buttons and marks the profile as
            // read.
            this.buttonModifyNick.IsEnabled = true;
            this.bc1.IsEnabled = true;
            this.bc2.IsEnabled = true;
            this.bc3.IsEnabled = true;
            this.bc4.IsEnabled = true;
            this.bc5.IsEnabled = true;
            this.textOut_nick1.IsReadOnly = false;
            this.textOut_nick2.IsReadOnly = false;
            this.textMoney.IsReadOnly = false;
            this.isProfileRead = true;
        }

        private void buttonModifyNick_Click(object sender, RoutedEventArgs e)
        {
            // The text is encoded the same way the read decoded it, and every length below is a
            // byte count of that result.
            byte[] textBytes_1 = Encoding.Default.GetBytes(this.textOut_nick1.Text);
            byte[] textBytes_2 = Encoding.Default.GetBytes(this.textOut_nick2.Text);
            bool checker = false;

            // Each '#' colour marker must be followed by a digit '0'..'9'. The first bad marker
            // stops the save before the file is opened.
            for (int iterator1 = 0; iterator1 < textBytes_1.Length; ++iterator1)
            {
                if (checker)
                {
                    if (textBytes_1[iterator1] >= '0' && textBytes_1[iterator1] <= '9')
                    {
                        checker = false;
                    }
                    else
                    {
                        System.Windows.MessageBox.Show(@"После знака " + "\"#\"" + @" должна быть хотя бы одна цифра, идентифицирующая цвет", "Некорректный ввод", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                }
                // The '#' test runs after the digit test, so "##" fails on the second '#'. A '#'
                // as the last byte has nothing after it and passes.
                if (textBytes_1[iterator1] == '#')
                {
                    checker = true;
                }
            }

            // Reset so a trailing '#' in the first name does not carry into the second name's
            // check.
            checker = false;
            for (int iterator2 = 0; iterator2 < textBytes_2.Length; ++iterator2)
            {
                if (checker)
                {
                    if (textBytes_2[iterator2] >= '0' && textBytes_2[iterator2] <= '9')
                    {
                        checker = false;
                    }
                    else
                    {
                        System.Windows.MessageBox.Show(@"После знака " + "\"#\"" + @" должна быть хотя бы одна цифра, идентифицирующая цвет", "Некорректный ввод", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                }
                if (textBytes_2[iterator2] == '#')
                {
                    checker = true;
                }
            }

            // A bad money value in the short layout also stops the save before the file is opened,
            // and the box shows the last good value again.
            if (!int.TryParse(this.textMoney.Text, out int money) && textBytes_2.Length <= 18)
            {
                System.Windows.MessageBox.Show("Значение в поле " + "\"Деньги игрока (CR)\"" + " должно быть в промежутке от " + int.MinValue.ToString() + " до " + int.MaxValue.ToString(), "Неверное значение", MessageBoxButton.OK, MessageBoxImage.Hand);
                this.textMoney.Text = this.Money_val.ToString();
                return;
            }

            // The hex boxes are rebuilt from the bytes actually written.
            this.textNick_HEX1.Text = null;
            this.textNick_HEX2.Text = null;
            // OpenWrite keeps the file's existing length and contents, so only the offsets written
            // below change.
            var stream = File.OpenWrite(this.profileFiles[this.listProfs.SelectedIndex].FullName);
            stream.Position = 4;
                        
            // Offsets 4 to 64: an even offset gets character (offset-4)/2 and an odd one gets a
            // zero. For example, offset 10 gets character 3 and offset 11 gets a zero. Past the
            // text every byte is zero, characters beyond 31 are ignored, and offset 65 is not
            // written.
            for(int i1=4; i1 <= 64; i1++)
	        {
                if ((i1 - 4) / 2 < textBytes_1.Length)
		        {
                    if (i1 % 2 == 0)
                    {
                        this.textNick_HEX1.Text += string.Format("{0,1:X} ", textBytes_1[(i1 - 4) / 2]);
                        stream.WriteByte(textBytes_1[(i1 - 4) / 2]);
                    }
                    else
                    {
                        stream.WriteByte(0);
                    }
		        }
		        else
		        {
                    stream.WriteByte(0);
		        }
	        }
	
	        stream.Position = 100;
            // Offsets 100 to 135 hold characters 0 to 17. An odd offset looks back at the
            // character just written via (offset-101)/2, e.g. offset 103 checks character 1.
            for (int i2 = 100; i2 <= 135; i2++)
	        {
                if ((i2 - 100) / 2 < textBytes_2.Length)
		        {
                    if (i2 % 2 == 0)
                    {
                        this.textNick_HEX2.Text += string.Format("{0,1:X} ", textBytes_2[(i2 - 100) / 2]);
                        stream.WriteByte(textBytes_2[(i2 - 100) / 2]);
                    }
                    else
                    {
                        // With check_hide_c ticked, the byte after a '#' or a digit is 3 instead
                        // of 0.
                        if ((textBytes_2[(i2 - 101) / 2] == '#' || (textBytes_2[(i2 - 101) / 2] >= '0' && textBytes_2[(i2 - 101) / 2] <= '9')) && this.check_hide_c.IsChecked.GetValueOrDefault())
                        {
                            stream.WriteByte(3);
                        }
                        else
                        {
                            stream.WriteByte(0);
                        }
                    }
		        }
		        else
		        {
                    stream.WriteByte(0);
		        }
	        }
	        
	
	        // The layout follows the encoded length of the second name, not check_more18s: up to
	        // 18 bytes, the money follows at 136.
	        if (textBytes_2.Length <= 18)
	        {
                // The money value was checked before the file was opened.
                this.Money_val = money;
                // GetBytes gives the four bytes in the machine's order, little-endian on x86 and
                // x64, which is the order ReadInt32 reads back.
                byte[] moneyBlocks = BitConverter.GetBytes(this.Money_val);

                stream.Position = 136;
                stream.Write(moneyBlocks, 0, moneyBlocks.Length);

                // Zeroing starts at 140, right after the four money bytes.
                for (int i3 = 136 + moneyBlocks.Length; i3 < 203; i3++)
		        {
                    stream.WriteByte(0x0);
		        }
	        }
	        else
	        {
		        // Long name: offsets 136 to 141 continue the same pairing with characters 18 to
		        // 20, in place of the money bytes.
		        for (int i1 = 136; i1 < 142; i1++)
				{ 
					if ((i1 - 100) / 2 < textBytes_2.Length)
					{
						if (i1 % 2 == 0)
						{
							this.textNick_HEX2.Text += string.Format("{0,1:X} ", textBytes_2[(i1 - 100) / 2]);
							stream.WriteByte(textBytes_2[(i1 - 100) / 2]);
						}
						else
						{
                            if ((textBytes_2[(i1 - 101) / 2] == '#' || (textBytes_2[(i1 - 101) / 2] >= '0' && textBytes_2[(i1 - 101) / 2] <= '9')) && this.check_hide_c.IsChecked.GetValueOrDefault())
							{
								stream.WriteByte(3); 
							}
							else
							{
								stream.WriteByte(0);
							}
						}
					}
					else
					{
						stream.WriteByte(0);
					}
				}
		        // Past 21 characters, the four bytes at 142 to 145 are set to 1; this is the block
		        // the long-layout read skips before slot 21.
		        if (textBytes_2.Length > 21)
		        {
			        for(int i2 = 142; i2 < 146; i2++)
			        {
				        stream.WriteByte(0x1);
			        }
			
			        // Offsets 146 to 202 carry characters 21 to 49 via (offset-104)/2, e.g. 146
			        // gets character 21 and 202 gets character 49. The look-back index becomes
			        // (offset-105)/2, and characters beyond 50 are dropped.
			        for(int i3 = 146; i3 < 203; i3++)
			        {
				        if((i3 - 104) / 2 < textBytes_2.Length)
				        {
					        if(i3 % 2 == 0)
					        {
						        this.textNick_HEX2.Text += string.Format("{0,1:X} ", textBytes_2[(i3 - 104) / 2]);
						        stream.WriteByte( textBytes_2[(i3 - 104) / 2] );
					        }
					        else
					        {
                                if ((textBytes_2[(i3 - 105) / 2] == '#' || (textBytes_2[(i3 - 105) / 2] >= '0' && textBytes_2[(i3 - 105) / 2] <= '9')) && this.check_hide_c.IsChecked.GetValueOrDefault())
						        {
							        stream.WriteByte(3);
						        }
						        else
						        {
							        stream.WriteByte(0);
						        }
					        }
				        }
				        else
				        {
					        stream.WriteByte(0x0);
				        }
			        }
		        }
		        else
		        {
			        // For 19 to 21 characters, offsets 142 to 202 are zeroed; the loop above
			        // already left the stream at 142.
			        stream.Position = 142;
			        for(int i1 = 142; i1 < 203; i1++)
			        {
				        stream.WriteByte(0x0);
			        }
		        }
	        }
	
	        stream.Flush();
	        stream.Close();
        }

        /// <summary>
        /// Rebuilds both the list and profileFiles so their indexes keep matching. Clearing the
        /// list drops the selection to -1, which turns off reading and saving.
        /// </summary>
        private void bUpdateList_Click(object sender, RoutedEventArgs e)
        {
            this.listProfs.Items.Clear();
			
            // Exists is cached from its first read, so a Savegame folder made since then is seen
            // only after a Refresh.
            this.s_dir.Refresh();
            if (this.s_dir.Exists)
            {
                this.profileFiles = this.s_dir.GetFiles("player*.sav");
                foreach (FileInfo file in this.profileFiles)
                {
                    this.listProfs.Items.Add(file.Name);
                }
            }
        }

        /// <summary>
        /// Opens WindowColors as a separate window without blocking this one.
        /// </summary>
        private void buttonShowColors_Click(object sender, RoutedEventArgs e)
        {
            var windowColors = new WindowColors();
            windowColors.Show();
        }

        /// <summary>
        /// Drops every '\0' wherever it is, not only at the end, e.g. "A\0B\0\0" gives "AB".
        /// </summary>
        private string RemoveEmptySymbols(string inp)
        {
            char[] ch = inp.ToCharArray();
            string outCurrent = "";
            for (int i1 = 0; i1 < ch.Length; i1++)
            {
                if (ch[i1] != '\0')
                {
                    outCurrent += ch[i1];
                }
            }
		
            return outCurrent;
        }
    }
}
