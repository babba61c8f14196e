using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using MelteRa.Adapters;
using Microsoft.Phone.Controls;

namespace MelteRa {
	public partial class SeldaDor : UserControl {

   }
}
