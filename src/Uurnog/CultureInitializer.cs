/*
 * On Awake, sets the current thread's culture and UI culture to the invariant culture, so
 * formatting and parsing stop depending on the machine's locale.
 */
using UnityEngine;
using System.Threading;
using System.Globalization;
using UnityEngine.SceneManagement;

namespace Uurnog
{
    public class CultureInitializer : MonoBehaviour 
    {
        void Awake() {
            Thread thread = Thread.CurrentThread;
            CultureInfo ci = CultureInfo.InvariantCulture;
            
            Thread.CurrentThread.CurrentUICulture = ci;
            thread.CurrentCulture = ci;
        }

    }
}
