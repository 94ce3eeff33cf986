/*
 * Drives the tools through a WinForms window. The Shown event starts Check, which runs each tool's
 * prerequisite check off the UI thread. Install then runs the tools whose status calls for it,
 * again on a worker thread, and each phase refreshes the rows when it ends. The installed flag
 * links the phases: it turns the Install button into Close and decides Cancelled when the form
 * closes. AutoAdvance chains both phases and the close without any click.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SyvoLin
{
    /// <summary>
    /// The installer's window: when shown it checks every tool and lists them; Install flashes
    /// what silent mode would flash, then the same button closes the window. Cancel, or closing
    /// the window before the install, sets Cancelled.
    /// </summary>
    public class FormMain : Form
    {
        private readonly ToolsCollection tools;
        private readonly ListView listTools = new ListView();
        private readonly Button buttonInstall = new Button();
        private readonly Button buttonCancel = new Button();
        private bool installed = false;

        public bool AutoAdvance { get; set; }
        public bool Cancelled { get; private set; }

        public FormMain(ToolsCollection tools)
        {
            this.tools = tools;
            Text = "IXVEVO Elite Thunderbolt 3 Docking Station - Firmware Multi-installer";
            ClientSize = new Size(820, 250);
            listTools.View = View.Details;
            listTools.Bounds = new Rectangle(10, 10, 800, 190);
            listTools.Columns.Add("Firmware", 220);
            listTools.Columns.Add("Installed", 120);
            listTools.Columns.Add("New", 120);
            listTools.Columns.Add("Status", 110);
            listTools.Columns.Add("Messages", 220);
            buttonInstall.Text = "Install";
            buttonInstall.Bounds = new Rectangle(640, 210, 80, 28);
            // Stays disabled until Check finishes, so Install cannot start before the tools have
            // reported their status.
            buttonInstall.Enabled = false;
            buttonInstall.Click += (sender, e) => { if (installed) Close(); else Install(); };
            buttonCancel.Text = "Cancel";
            buttonCancel.Bounds = new Rectangle(730, 210, 80, 28);
            buttonCancel.Click += (sender, e) => Close();
            CancelButton = buttonCancel;
            Controls.AddRange(new Control[] { listTools, buttonInstall, buttonCancel });
            Shown += (sender, e) => Check();
            FormClosing += (sender, e) => Cancelled = !installed;
            // These first rows show the tools' values as they stand before any check.
            FillRows();
        }

        private async void Check()
        {
            // The loop runs on a thread-pool thread so the window stays responsive. The code after
            // the await resumes on the UI thread, where touching controls is allowed.
            await Task.Run(() =>
            {
                foreach (ITool tool in tools)
                {
                    // Each tool is caught on its own, so one failing check does not stop the rest;
                    // the failure is only logged.
                    try
                    {
                        Log.Write("Checking prerequisites for {0}", "FormMain.Check", LogLevel.Informative, tool.Name);
                        tool.CheckPrerequisites();
                    }
                    catch (Exception exc)
                    {
                        Log.WriteException(exc, "FormMain.Check");
                    }
                }
            });
            FillRows();
            buttonInstall.Enabled = true;
            // With AutoAdvance, Install starts as soon as checking ends, and Install in turn
            // closes the window.
            if (AutoAdvance)
            {
                Install();
            }
        }

        private async void Install()
        {
            buttonInstall.Enabled = false;
            buttonCancel.Enabled = false;
            await Task.Run(() =>
            {
                foreach (ITool tool in tools)
                {
                    try
                    {
                        // Only tools reporting OutOfDate or Unknown are run; a tool with any other
                        // status is skipped.
                        if (tool.Status == FirmwareStatus.OutOfDate || tool.Status == FirmwareStatus.Unknown)
                        {
                            Log.Write("Installing firmware for {0}", "FormMain.Install", LogLevel.Informative, tool.Name);
                            tool.Run();
                        }
                    }
                    catch (Exception exc)
                    {
                        Log.WriteException(exc, "FormMain.Install");
                    }
                }
            });
            // Set even when every tool failed, since failures are only logged. From here the form
            // counts as installed, so closing it does not set Cancelled.
            installed = true;
            FillRows();
            buttonInstall.Text = "Close";
            buttonInstall.Enabled = true;
            if (AutoAdvance)
            {
                Close();
            }
        }

        private void FillRows()
        {
            listTools.Items.Clear();
            foreach (ITool tool in tools)
            {
                // The values are added in the same order as the five columns created in the
                // constructor.
                listTools.Items.Add(new ListViewItem(new string[] { tool.Description, tool.ExistVersion, tool.NewVersion, tool.Status.ToString(), tool.Messages }));
            }
        }
    }
}
