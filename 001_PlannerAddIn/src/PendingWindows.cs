// Placeholder until the windows join the build: the two members of windows (UcTask.cs and
// PlannerLib/UI/InputUI.xaml.cs) that the non-window files use. Delete this file when those
// files are compiled.
using System.Collections.Generic;

namespace PlannerAddIn
{
    public partial class UcTask
    {
        public static bool _isCkListChanged;
    }
}

namespace PlannerLib.UI
{
    public partial class InputUI : System.Windows.Window
    {
        public List<InputDetail> InputDetails;

        public InputUI(List<InputDetail> inputInfo)
        {
            InputDetails = inputInfo;
        }
    }
}
