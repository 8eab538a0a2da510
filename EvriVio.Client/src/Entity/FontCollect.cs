/*
 * A selectable tag entry holding an id, a name and a checked flag; only the flag notifies bound
 * views of changes, through the MvvmLight base class.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace EvriVio.Client.Entity
{
    public class FontCollect : ViewModelBase
    {
         /// <summary>
        /// 标签号
        /// </summary>
        public string FontTagId
        {
            get;
            set;
        }
        /// <summary>
        /// 专辑名称
        /// </summary>
        public string FontTagName
        {
            get;
            set;
        }

        private bool _isChecked = false;
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set {
                _isChecked = value;
                // This notifies on every set, even when the new value equals the old one.
                this.RaisePropertyChanged(() => IsChecked);
            }
        }
    }

}
