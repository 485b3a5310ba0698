using System;

namespace PlannerAddIn.Consent
{
    /// <summary>
    /// Waits for typing to pause: each TextChanged starts the wait again, and Idled is raised
    /// (on a worker thread) once no text has changed for the given milliseconds.
    /// </summary>
    public class TypeAssistant
    {
        private readonly System.Threading.Timer timer;
        private readonly int waitTime;

        public event EventHandler Idled;

        public TypeAssistant(int waitTime)
        {
            this.waitTime = waitTime;
            timer = new System.Threading.Timer(state => Idled?.Invoke(this, EventArgs.Empty));
        }

        public void TextChanged()
        {
            timer.Change(waitTime, System.Threading.Timeout.Infinite);
        }
    }
}
