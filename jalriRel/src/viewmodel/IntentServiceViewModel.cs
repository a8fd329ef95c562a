/*
 * Supplies the localized texts for a new andon call and a new logistics call.
 */
using jalriRel.Resources;

namespace jalriRel.Viewmodel
{
  public class IntentServiceViewModel
  {
    public string AndonReceivedString { get { return AppResources.NewAndonReceived; } }
    public string LogisticReceivedString { get { return AppResources.NewLogisticsReceived; } }
  }
}
