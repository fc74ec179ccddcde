/*
 * Lists serial ports as COMDevice items in an owner-drawn list box. The constructor subscribes to
 * an ImprovedSerialPort monitor and fills the list from GetPortInfos. Each port change, and each
 * assignment to Filters, runs UpdateAvailableSerialPorts. That method moves onto the UI thread,
 * drops ports outside the filters, adds new ports, removes vanished ones and raises PortsChanged
 * with both lists. Selection changes raise SerialPortSelected. The background setters store a
 * colour on a device, which DrawItem then paints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using SerialPortTools;

namespace GALLATRO.UserControls
{
	public partial class serialPortUserControl : System.Windows.Forms.UserControl
	{
		public enum ConnectionState { Disconnected, Connecting, Connected }

		ImprovedSerialPort portsMonitor;
		COMDevice connectedDevice;
		/// <summary>
		/// Null or empty means every port is listed.
		/// </summary>
		string[] _Filters;

		private ListBox listBox_connectedDevices;
		

		public string[] Filters
		{
			get
			{
				return _Filters;
			}
			set
			{
				_Filters = value;
				// The filter is applied at once to a fresh port list, so items it excludes are
				// removed and reported through PortsChanged.
				UpdateAvailableSerialPorts(ImprovedSerialPort.GetPortInfos());
			}
		}

		private SafeSerialPort safeSerialPort1;
		public event EventHandler<PortsChangedEventArgs> PortsChanged;
		public event EventHandler<COMDevice> SerialPortSelected;

		public COMDevice SelectedDevice {
        	// Null when nothing is selected.
        	get { return listBox_connectedDevices.SelectedItem as COMDevice; }
        	set { listBox_connectedDevices.SelectedItem = value; }
    	}

    	public IEnumerable<COMDevice> AvailablePorts {
        	get { return listBox_connectedDevices.Items.Cast<COMDevice>(); }
    	}

		public serialPortUserControl()
		{
			InitializeComponent();

			portsMonitor = new ImprovedSerialPort();
			portsMonitor.PortsChanged += SerialPort_HandlePortsChanged;
			UpdateAvailableSerialPorts(ImprovedSerialPort.GetPortInfos());
		}

		void SerialPort_HandlePortsChanged(object sender, PortsChangedArgs e)
		{
			UpdateAvailableSerialPorts(e.AllPorts);
		}
		void UpdateAvailableSerialPorts(IEnumerable<PortInfo> Ports)
		{
			// Invoke runs the same method synchronously on the UI thread, where the list box may
			// be changed.
			if (this.InvokeRequired)
				Invoke(new MethodInvoker(() => UpdateAvailableSerialPorts(Ports)));

			else
			{
				// Filtering works on this copy, so the caller's sequence is left unchanged.
				List<PortInfo> ports = new List<PortInfo>(Ports);

				if (Filters != null && Filters?.Length != 0)
				{
					for (int i = 0; i < ports.Count; i++)
					{
						if (!Filters.Contains(ports[i].BusReportedDeviceDescription))
						{
							ports.RemoveAt(i);
							// Stepping back keeps the loop on the element that shifted into slot
							// i. For example, with [A, B, C] and B removed at i = 1, i becomes 0
							// and then 1 again, so C is checked next.
							i--;
						}
					}
				}
				// Add new ports:
				List<COMDevice> added = new List<COMDevice>();
				foreach (PortInfo port in ports)
				{
					// A port already shown, matched with == on PortInfo, keeps its existing
					// COMDevice, along with its BackColor.
					if (listBox_connectedDevices.Items.Cast<COMDevice>().Any(x => x.PortInfo == port))
						continue;

					COMDevice comDevice = new COMDevice() { PortInfo = port };
					listBox_connectedDevices.Items.Add(comDevice);
					added.Add(comDevice);
				}

				// Remove old ports:
				List<COMDevice> removed = new List<COMDevice>();
				for (int i = 0; i < listBox_connectedDevices.Items.Count; i++)
				{
					// Items whose port vanished are removed here, and so are items that a newly
					// set filter now excludes.
					if (!ports.Any(x => x == (listBox_connectedDevices.Items[i] as COMDevice).PortInfo))
					{
						// Update selection if removed item has focus:
						COMDevice item = listBox_connectedDevices.Items[i] as COMDevice;
						// The selection is cleared before the item is removed.
						if (item == SelectedDevice)
							SelectedDevice = null;

						listBox_connectedDevices.Items.Remove(item);
						removed.Add(item);
						// Same index step back as in the filter loop above.
						i--;
					}
				}

				// Send event:
				if (added.Count > 0 || removed.Count > 0)
					PortsChanged?.Invoke(this, new PortsChangedEventArgs(added, removed));
			}
		}
		private void listView_connectedDevices_Resize(object sender, EventArgs e)
		{
			var listView = sender as ListView;
			listView.Columns[0].Width = listView.Width;
		}
		/// <summary>
		/// The sender passed on is the list box, not this control.
		/// </summary>
		private void listBox_connectedDevices_SelectedValueChanged(object sender, EventArgs e)
		{
			// Send event:
			SerialPortSelected?.Invoke(sender, SelectedDevice);
		}

		private void listBox_connectedDevices_DrawItem(object sender, DrawItemEventArgs e)
		{
			var box = sender as ListBox;

			// Draw the background of the ListBox control for each item.
			e.DrawBackground();

			bool highlight = (e.State & DrawItemState.Selected) == DrawItemState.Selected;

			int index = e.Index;

			// Index is −1 when there are no items. In that case only the background and the focus
			// rectangle are drawn.
			if(index >= 0 && index < box.Items.Count)
			{
				COMDevice item = box.Items[index] as COMDevice;
				Graphics graphics = e.Graphics;
				// Draw the background of the item.
				graphics.FillRectangle(new SolidBrush(item.BackColor), e.Bounds);

				// Draw the text:
				SolidBrush brush = new SolidBrush(item.ForeColor);
				SizeF size = graphics.MeasureString(item.Text, e.Font);
				Rectangle rect = box.GetItemRectangle(index);

				// The text sits 10 pixels in from the left and is centred vertically. For example,
				// a 28-pixel item with 13-pixel text draws at rect.Y + 7.
				Point point = new Point(10, (int)(rect.Height - size.Height) / 2 + rect.Y);
				graphics.DrawString(item.Text, e.Font, brush, point);

				// The − 1 keeps the right and bottom edges of the border inside the item.
				if (highlight)
					e.Graphics.DrawRectangle(System.Drawing.Pens.DarkGray, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
			}
			// If the ListBox has focus, draw a focus rectangle around the selected item.
			e.DrawFocusRectangle();
		}
		public void SetSelectedDeviceBackground(Color background)
		{
			if (SelectedDevice == null)
				return;

			// The colour lives on the COMDevice and DrawItem reads it. Invalidate is needed to
			// show it.
			SelectedDevice.BackColor = background;
			listBox_connectedDevices.Invalidate();
		}
		public void SetDeviceBackground(COMDevice device, Color background)
		{
			if (device == null)
				return;

			device.BackColor = background;
			// A device not in the list is still given the colour, but no repaint happens.
			if (listBox_connectedDevices.Items.Contains(device))
				listBox_connectedDevices.Invalidate();
		}
	}
}
