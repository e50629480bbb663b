using System.Windows.Forms;
using System.Runtime.CompilerServices;
namespace BRIVOBEX
{
    /// <summary>
    /// Custom Component Wants To be closed
    /// </summary>
    public delegate void CustomControlWantsToCloseHandler();
}
