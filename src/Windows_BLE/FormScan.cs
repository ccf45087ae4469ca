/*
 * Lets the user pick up to eight devices from a list of names and hands them to MainViewModel in
 * the order they were picked. The caller fills deviceNameList before the form loads, and the load
 * handler turns it into list items and sizes the selectedIndices array. Each selection change
 * keeps that array in click order, and the button passes it with the selected count to
 * ConnectToIndices. The form then waits a time that grows with the count and closes itself.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading.Tasks;
using Ixviro.ViewModels;

namespace Windows_BLE
{
    public partial class FormScan : Form
    {
        /// <summary>
        /// Names shown in the list box; it must be filled before the form loads.
        /// </summary>
        public List<string> deviceNameList = new List<string>();
        public MainViewModel MainViewModel;
        private int selectedCount;

        public FormScan(MainViewModel p_MainViewModel)
        {
            InitializeComponent();
            MainViewModel = p_MainViewModel;
        }

        async private void button1_Click(object sender, EventArgs e)
        {
            // Up to eight devices are accepted; nine or more only show the error.
            if(deviceListBox.SelectedIndices.Count > 8)
            {
                MessageBox.Show("Selected device number exceeding connection limit. Select less than 8 devices to continue",
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            picIndicator.Visible = true;
            for (int i = 0; i < deviceListBox.SelectedIndices.Count; i++)
            {
                System.Console.WriteLine(selectedIndices[i]);
            }

            // Passes the click-ordered indices, and only the first count entries of the array
            // count as selected.
            MainViewModel.ConnectToIndices(selectedIndices, deviceListBox.SelectedIndices.Count);
            button1.Enabled = false;
            // Allows a fixed 8 s plus 2 s per device before closing; for example, 3 devices wait
            // 14000 ms.
            int awaitTime = 8000 + (deviceListBox.SelectedIndices.Count * 2000);
            await Task.Delay(awaitTime);
            Close();
        }

        private void DeviceListForm_Load(object sender, EventArgs e)
        {
            for (int i = 0; i < deviceNameList.Count; i++)
            {
                string name = deviceNameList[i];
                deviceListBox.Items.Add(name);
            }
            // One slot beyond the item count, so the removal scan below can read position count
            // without leaving the array.
            selectedIndices = new int[deviceNameList.Count + 1];
            button1.Enabled = false;
        }

        private void DeviceListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (deviceListBox.SelectedIndices.Count > 0)
            {
                button1.Enabled = true;
                // When the selection grew, the first selected index not among the stored entries
                // is appended at the last position. For example, with [3] stored, selecting 1 as
                // well gives [3,1].
                if (deviceListBox.SelectedIndex != -1 && deviceListBox.SelectedIndices.Count > selectedCount)
                {
                    int j = -1;
                    for (int i = 0; i < deviceListBox.SelectedIndices.Count; i++)
                    {
                        int curSelIndex = deviceListBox.SelectedIndices[i];
                        bool different = true;
                        for (int k = 0; k < deviceListBox.SelectedIndices.Count - 1; k++)
                        {
                            int preSelIndex = selectedIndices[k];
                            if (curSelIndex == preSelIndex)
                            {
                                different = false;
                                break;
                            }
                        }
                        if (different)
                        {
                            j = i;
                            break;
                        }
                    }
                    if(j != -1)
                    {
                        selectedIndices[deviceListBox.SelectedIndices.Count - 1] = deviceListBox.SelectedIndices[j];
                    }
                }

                // Finds the first stored entry that is no longer selected and shifts the later
                // entries left over it. For example, deselecting 3 from [3,1] leaves [1].
                int realSelectedIndex = -1;
                for (int i = 0; i < deviceListBox.SelectedIndices.Count + 1; i++)
                {
                    int curSelIndex = selectedIndices[i];
                    bool different = true;
                    for (int j = 0; j < deviceListBox.SelectedIndices.Count; j++)
                    {
                        int preSelIndex = deviceListBox.SelectedIndices[j];
                        if (curSelIndex == preSelIndex)
                        {
                            different = false;
                            break;
                        }
                    }
                    if (different)
                    {
                        realSelectedIndex = i;
                        break;
                    }
                }

                if (realSelectedIndex != -1)
                {
                    for (int i = realSelectedIndex; i < deviceListBox.SelectedIndices.Count; i++)
                    {
                        selectedIndices[i] = selectedIndices[i + 1];
                    }
                }
            }
            else
            {
                button1.Enabled = false;
            }
            // Remembered so the next change can tell whether an item was added.
            selectedCount = deviceListBox.SelectedIndices.Count;
        }
    }

}
