/*
 * Adds an extension that runs an action on the thread owning an ISynchronizeInvoke target. It goes
 * through Invoke when marshalling is required and otherwise calls the action directly.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace JalviRia.UI
{
    public static class ControlHelpers
    {
        private static readonly Object[] Empty = new Object[0];


        public static void InvokeIfRequired(this ISynchronizeInvoke control, Action action)
        {
            try
            {
                if (control.InvokeRequired)
                {
                    // Invoke blocks until the action has run on the owning thread.
                    control.Invoke(action, ControlHelpers.Empty);
                }
                else
                {
                    action.Invoke();
                }
            }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
            catch(InvalidAsynchronousStateException) { }
            catch { }
        }
    }
}
