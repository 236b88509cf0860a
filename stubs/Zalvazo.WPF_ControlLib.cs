// Stand-in for the outside WPF control library (Zalvazo.WPF_ControlLib): the axis radio button
// with its download state and upload progress, and the curve kinds.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zalvazo.WPF_ControlLib
{
    /// <summary>
    /// A radio button that shows pending changes in another colour and, between StartProgress and
    /// EndProgress, the progress in percent after its content.
    /// </summary>
    public class ProgressRadioButtton : RadioButton
    {
        public enum State
        {
            Downloaded,
            ChangesPending
        }

        private State m_dataState;
        private int m_progress;
        private object m_content;
        private bool m_inProgress;

        public State DataState
        {
            get { return m_dataState; }
            set
            {
                m_dataState = value;
                if (value == State.ChangesPending)
                {
                    Foreground = Brushes.DarkOrange;
                }
                else
                {
                    ClearValue(ForegroundProperty);
                }
            }
        }

        public int Progress
        {
            get { return m_progress; }
            set
            {
                m_progress = value;
                if (m_inProgress)
                {
                    Content = m_content + " " + value + "%";
                }
            }
        }

        public void StartProgress()
        {
            m_content = Content;
            m_inProgress = true;
            Progress = 0;
        }

        public void EndProgress()
        {
            m_inProgress = false;
            Content = m_content;
        }
    }
}

namespace Zalvazo.WPF_ControlLib.AxisResponseCurve
{
    public enum CurveType
    {
        Linear
    }
}
