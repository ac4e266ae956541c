/*
 * Holds the state of a status message for binding: whether it is shown, its ProcessType, its text
 * and a progress range. Each property setter raises PropertyChanged so a bound view refreshes, and
 * all but IsVisible skip the event when the value is unchanged. The SetMessageData overloads
 * update several properties in one call, the longer one adding the progress values before
 * delegating to the shorter.
 */
using AccesstoolLite.Modules.Generics.Model;
using GalaSoft.MvvmLight;

namespace AccesstoolLite.Modules.Generics.ViewModels
{
    public class ProcessMessageViewModel : ViewModelBase
    {
        #region Propiedades

        private bool _isVisible;
        public bool IsVisible
        {
            get { return _isVisible; }
            // Raises PropertyChanged even when the value is unchanged, so setting true again still
            // notifies listeners.
            set
            {
                _isVisible = value;
                RaisePropertyChanged("IsVisible");
            }
        }

        private ProcessType _processType;
        public ProcessType ProcessType
        {
            get { return _processType; }
            set
            {
                if (_processType == value) return;
                _processType = value;
                RaisePropertyChanged("ProcessType");
            }
        }

        private string _processMessage;
        public string ProcessMessage
        {
            get { return _processMessage; }
            set
            {
                if (_processMessage == value) return;
                _processMessage = value;
                RaisePropertyChanged("ProcessMessage");
            }
        }

        private double _progressMaxValue;
        public double ProgressMaxValue
        {
            get { return _progressMaxValue; }
            set
            {
                if (_progressMaxValue == value) return;
                _progressMaxValue = value;
                RaisePropertyChanged("ProgressMaxValue");
            }
        }

        private double _progressCurrentValue;
        public double ProgressCurrentValue
        {
            get { return _progressCurrentValue; }
            set
            {
                if (_progressCurrentValue == value) return;
                _progressCurrentValue = value;
                RaisePropertyChanged("ProgressCurrentValue");
            }
        }
        #endregion

        #region Constructores

        public ProcessMessageViewModel()
        {
            _isVisible = false;
            _processType = ProcessType.None;
            _processMessage = string.Empty;

            // Progress starts at 0 of 1, so the range is non-zero before any progress is set.
            _progressCurrentValue = 0;
            _progressMaxValue = 1;
        }

        #endregion

        #region Metodos

        /// <summary>
        /// Leaves the progress values untouched, so a previous range and position carry over into
        /// the new message.
        /// </summary>
        public void SetMessageData(bool isVisible, ProcessType processType, string processMessage)
        {
            IsVisible = isVisible;
            ProcessType = processType;
            ProcessMessage = processMessage;
        }

        /// <summary>
        /// Progress values are applied first, so their change notifications fire before those for
        /// visibility, type and message.
        /// </summary>
        public void SetMessageData(bool isVisible, ProcessType processType, string processMessage, double progressMaxValue, double progressCurrentValue)
        {
            ProgressMaxValue = progressMaxValue;
            ProgressCurrentValue = progressCurrentValue;
            SetMessageData(isVisible, processType, processMessage);
        }

        #endregion

    }
}
