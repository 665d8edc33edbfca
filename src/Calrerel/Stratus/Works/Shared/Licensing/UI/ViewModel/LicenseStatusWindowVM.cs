/*
 * Prepares trial and subscription dates for display. For each date it keeps a DateTime and a
 * short-date string, and end dates also get a days-left count and its text. Setting an end date
 * cascades: days left are counted from the date captured at construction, then the count, its
 * string, the formatted date and the date itself each raise PropertyChanged. Start dates only
 * update their string. The string properties can also be set directly, which overrides them until
 * the matching date changes again.
 */
using System;
using System.ComponentModel;

namespace Calrerel.Stratus.Works.Shared.Licensing.UI.ViewModel
{
    public class LicenseStatusWindowVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Captured once, so an instance kept past midnight still counts days from the day it was
        /// created.
        /// </summary>
        readonly DateTime _today;

        public LicenseStatusWindowVM()
        {
            _today = DateTime.Today;
        }

        /// <summary>
        /// TimeSpan.Days truncates toward zero: an end date 3 days after _today gives 3, an end
        /// date 2 days before gives -2, and any end time less than a day on either side of midnight
        /// today gives 0.
        /// </summary>
        private int daysLeft(DateTime endDate)
        {
            try
            {
                TimeSpan t = endDate - _today;
                return t.Days;
            }
            catch (Exception)
            {
                return -1;
            }
        }
        
        private DateTime _trialStartDate;
        public DateTime TrialStartDate
        {
            // Unlike the other three dates, this getter returns the stored value with its time of
            // day.
            get { return _trialStartDate; }
            set
            {
                if (_trialStartDate != value)
                {
                    _trialStartDate = value;
                    TrialStart = _trialStartDate.ToShortDateString();
                    NotifyPropertyChanged("TrialStartDate");
                }
            }
        }    
        private string _trialStart;
        public string TrialStart
        {
            get { return _trialStart; }
            set
            {
                if (_trialStart != value)
                {
                    _trialStart = value;
                    NotifyPropertyChanged("TrialStart");
                }
            }
        }

        /// <summary>
        /// The field starts at DateTime.MinValue, so assigning that value to a new instance changes
        /// nothing: TrialEnd stays null and TrialDaysLeft stays 0.
        /// </summary>
        private DateTime _trialEndDate;
        public DateTime TrialEndDate
        {
            // The getter drops the time of day, but the setter compares the full value, so setting
            // the same day with another time still runs the cascade.
            get { return _trialEndDate.Date; }
            set
            {
                if (_trialEndDate != value)
                {
                    _trialEndDate = value;
                    // The count is set before the formatted date: an end date 10 days after
                    // construction makes TrialDaysLeft 10 and TrialDaysLeftStr "10" before
                    // TrialEnd and TrialEndDate notify.
                    TrialDaysLeft = daysLeft(_trialEndDate);
                    TrialEnd = _trialEndDate.ToShortDateString();
                    NotifyPropertyChanged("TrialEndDate");
                }
            }
        }
        private string _trialEnd;
        public string TrialEnd
        {
            get { return _trialEnd; }
            set
            {
                if (_trialEnd != value)
                {
                    _trialEnd = value;
                    NotifyPropertyChanged("TrialEnd");
                }
            }
        }

        private DateTime _subStartDate;
        public DateTime SubStartDate
        {
            get { return _subStartDate.Date; }
            set
            {
                if (_subStartDate != value)
                {
                    _subStartDate = value;
                    SubStart = _subStartDate.ToShortDateString();
                    NotifyPropertyChanged("SubStartDate");
                }
            }
        }
        private string _subStart;
        public string SubStart
        {
            get { return _subStart; }
            set
            {
                if (_subStart != value)
                {
                    _subStart = value;
                    NotifyPropertyChanged("SubStart");
                }
            }
        }
        private DateTime _subEndDate;
        public DateTime SubEndDate
        {
            get { return _subEndDate.Date; }
            set
            {
                if (_subEndDate != value)
                {
                    _subEndDate = value;
                    // The same cascade as the trial end date, feeding SubDaysLeft and SubEnd.
                    SubDaysLeft = daysLeft(_subEndDate);
                    SubEnd = _subEndDate.ToShortDateString();
                    NotifyPropertyChanged("SubEndDate");
                }
            }
        }
        private string _subEnd;
        public string SubEnd
        {
            get { return _subEnd; }
            set
            {
                if (_subEnd != value)
                {
                    _subEnd = value;
                    NotifyPropertyChanged("SubEnd");
                }
            }
        }

        private string _trialDaysLeftStr;
        public string TrialDaysLeftStr
        {
            get { return _trialDaysLeftStr; }
            set
            {
                if (_trialDaysLeftStr != value)
                {
                    _trialDaysLeftStr = value;
                    NotifyPropertyChanged("TrialDaysLeftStr");
                }
            }
        }
        private string _subDaysLeftStr;
        public string SubDaysLeftStr
        {
            get { return _subDaysLeftStr; }
            set
            {
                if (_subDaysLeftStr != value)
                {
                    _subDaysLeftStr = value;
                    NotifyPropertyChanged("SubDaysLeftStr");
                }
            }
        }
        private int _trialDaysLeft;
        public int TrialDaysLeft
        {
            get { return _trialDaysLeft; }
            set
            {
                // There is no equality check here, so every assignment raises TrialDaysLeft, while
                // TrialDaysLeftStr notifies only when its text changes.
                _trialDaysLeft = value;
                TrialDaysLeftStr = _trialDaysLeft.ToString();
                NotifyPropertyChanged("TrialDaysLeft");
            }
        }
        private int _subDaysLeft;
        public int SubDaysLeft
        {
            get { return _subDaysLeft; }
            set
            {
                // Same as TrialDaysLeft: this always notifies, and the string notifies only when
                // it differs.
                _subDaysLeft = value;
                SubDaysLeftStr = _subDaysLeft.ToString();
                NotifyPropertyChanged("SubDaysLeft");
            }
        }

        #region INotifyPropertyChanged Members
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
