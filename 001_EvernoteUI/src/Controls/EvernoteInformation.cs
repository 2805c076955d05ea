/*
 * A user control that only loads its markup-defined content in the constructor.
 */
using Evernote.Common.Logging;
using System.Windows.Controls;

namespace Evernote.UI.Controls
{
  public partial class EvernoteInformation: UserControl
  {
    public EvernoteInformation()
    {
      InitializeComponent();
    }
  }
}
