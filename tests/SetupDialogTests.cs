/*
 * Tests drive the camera's modal setup dialog from a Windows Forms timer, whose ticks run inside
 * the dialog's own message loop while SetupDialog blocks. Each tick looks for the open form, lets
 * the test work its controls, then clicks a button so SetupDialog returns. The single test runs
 * the dialog three times on one camera, so each run sees the settings the one before it left.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ASCOM.SDK2.Tests
{
    // Runs under Xvfb: the dialog is shown for real by Camera.SetupDialog.
    public class SetupDialogTests
    {
        public SetupDialogTests()
        {
            // xUnit builds a new instance for every test, so this call runs before each one.
            Camera.UnregisterASCOM(typeof(Camera));
        }

        // Once the dialog shows, act works its controls and names the button to click.
        static void RunDialog(Camera camera, Func<Form, string> act)
        {
            Exception error = null;
            using (Timer timer = new Timer())
            {
                timer.Interval = 100;
                timer.Tick += (sender, e) =>
                {
                    Form form = Application.OpenForms.OfType<SetupDialogForm>().FirstOrDefault();
                    if (form == null)
                        return;
                    // Stopping first keeps later ticks from acting on the same form again.
                    timer.Stop();
                    // Cancel is the fallback, so a throwing act still closes the dialog and
                    // SetupDialog returns.
                    string button = "cancelButton";
                    try
                    {
                        button = act(form);
                    }
                    catch (Exception ex)
                    {
                        // The failure is kept and asserted only after the dialog has closed.
                        error = ex;
                    }
                    Find<Button>(form, button).PerformClick();
                };
                timer.Start();
                camera.SetupDialog();
            }
            Assert.Null(error);
        }

        static T Find<T>(Form form, string name) where T : Control
        {
            // Searches nested controls too; Single throws unless exactly one control has this
            // name.
            return (T)form.Controls.Find(name, true).Single();
        }

        [Fact]
        public void TheDialogConnectsSendsEachChangeAndSavesOnlyOnOK()
        {
            Camera camera = new Camera();
            RunDialog(camera, form =>
            {
                // The camera is connected while the dialog is open.
                Assert.True(camera.Connected);
                Assert.Equal(3, Find<ComboBox>(form, "cameraBox").Items.Count);
                Assert.Equal(7, Find<ComboBox>(form, "readoutModeBox").Items.Count);
                Assert.Equal(300, Find<NumericUpDown>(form, "emGainDacBox").Maximum);
                Find<ComboBox>(form, "readoutModeBox").SelectedIndex = 1;
                Find<CheckBox>(form, "emGainSwitchBox").Checked = true;
                Find<NumericUpDown>(form, "emGainDacBox").Value = 120;
                // Each change reaches the camera at once, before OK is clicked.
                Assert.Equal(1, camera.ReadoutMode);
                Assert.True(camera.EMGainSwitch);
                Assert.Equal(120, camera.EMGainDacSetting);
                return "okButton";
            });
            // Closing the dialog disconnects the camera it connected.
            Assert.False(camera.Connected);

            // The saved values fill the dialog; what changes under Cancel is not saved, not even
            // another camera.
            RunDialog(camera, form =>
            {
                Assert.Equal(1, Find<ComboBox>(form, "readoutModeBox").SelectedIndex);
                Assert.Equal(120, Find<NumericUpDown>(form, "emGainDacBox").Value);
                Assert.False(Find<ComboBox>(form, "gateModeBox").Enabled);
                Find<ComboBox>(form, "readoutModeBox").SelectedIndex = 2;
                Assert.Equal(2, camera.ReadoutMode);
                Find<ComboBox>(form, "cameraBox").SelectedIndex = 1;
                Assert.Equal("ICCD-1024", camera.SensorName);
                Assert.True(Find<ComboBox>(form, "gateModeBox").Enabled);
                return "cancelButton";
            });
            Assert.False(camera.Connected);
            camera.CameraIndex = 0;
            camera.Connected = true;
            // Reconnecting shows the values saved under OK (1 and 120), not the 2 set under
            // Cancel.
            Assert.Equal(1, camera.ReadoutMode);
            Assert.Equal(120, camera.EMGainDacSetting);

            // On a connected camera the camera list stays empty, and the camera stays connected.
            RunDialog(camera, form =>
            {
                // An already connected camera gets a disabled, empty list.
                Assert.False(Find<ComboBox>(form, "cameraBox").Enabled);
                Assert.Empty(Find<ComboBox>(form, "cameraBox").Items);
                return "cancelButton";
            });
            Assert.True(camera.Connected);
            camera.Connected = false;
        }
    }
}
