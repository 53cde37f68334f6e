/*
 * Sets the look of the view found by this instance's Tag from the current network state, driven by
 * the parameters taken from the "action" entry, and lets callers empty ListNode.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using LandeTec.Application;
using LandeTec.Application.ActionLogic;
using LandeTec.Network;

namespace LandeTec.Ui.Dynamic
{
    public partial class MetaData
    {
        private void OffLine(Dictionary<string,string> subOffline)
        { 
            // Without an "action" key the view is left untouched.
            if( subOffline.ContainsKey("action") ){
                var prams = ActionRoute.GetPrams(subOffline["action"]);

                // Connectivity is read once, so every parameter acts on the same state.
                bool isConnection = Operations.HasNetworkConnection();
                var view = page.getView(this.Tag);
                for (int i = 0; i < prams.Length; i++)
                {
                    // Unknown parameters are ignored, and "fade" and "hide" can both apply.
                    switch (prams[i])
                    {
                        case "fade":
                            // Offline dims the view to half opacity.
                            view.Opacity = isConnection ? 1 : 0.5;
                            break;
                        case "hide":
                            view.IsVisible = isConnection;
                            break;
                    }

                }
               
            }
        }

        public void ClearAllNodes()
        {
            ListNode.Clear();
        }
    }
}
