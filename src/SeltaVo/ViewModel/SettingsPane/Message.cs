/*
 * Holds one message entry for a settings list and turns its raw byte count into a readable size
 * label when it is constructed. The constructor fills the backing fields directly, so no change
 * notifications fire then. Later assignments go through SetProperty. Size is the display text, and
 * SizeInt keeps the raw count.
 */
using SeltaVo.Localization;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.SettingsPane
{
    public class Message : TortenexObservableObject
    {
        private string _keyMessage;
        public string KeyMessage
        {
            get { return _keyMessage; }
            set { SetProperty(ref _keyMessage, value); }
        }

        private string _lastUpdate;
        public string LastUpdate
        {
            get { return _lastUpdate; }
            set { SetProperty(ref _lastUpdate, value); }
        }

        private string _size;
        public string Size
        {
            get { return _size; }
            set { SetProperty(ref _size, value); }
        }

        private int _sizeInt;
        public int SizeInt
        {
            get { return _sizeInt; }
            set { SetProperty(ref _sizeInt, value); }
        }

        private string _timeStamp;
        public string TimeStamp
        {
            get { return _timeStamp; }
            set { SetProperty(ref _timeStamp, value); }
        }

        private string _id;
        public string Id
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }

        public Message(string name, string time, int size, string timeStamp, string id, bool downloaded)
        {
            _keyMessage = name;
            _lastUpdate = time;
            _timeStamp = timeStamp;
            _id = id;
            // An entry that is not downloaded always shows the catalog text for not downloaded and
            // a SizeInt of 0, whatever size was passed.
            if (!downloaded)
            {
                _size = MessageManager.getMessageCatalogWithDefault("NOTDOWNLOADED", MessageCatalogConstants.MSG_CAT_TABLET, "Not Downloaded");
                _sizeInt = 0;
            }
            else
            {
                // A downloaded entry with size 0 shows the same not-downloaded text, and SizeInt
                // ends up 0 from the assignment below.
                if (size == 0)
                {
                    _size = MessageManager.getMessageCatalogWithDefault("NOTDOWNLOADED", MessageCatalogConstants.MSG_CAT_TABLET, "Not Downloaded");
                }
                else
                {
                    string[] sizes = new[]
                    {
                        "B",
                        MessageManager.getMessageCatalogWithDefault("KB", MessageCatalogConstants.MSG_CAT_TABLET, "KB"),
                        MessageManager.getMessageCatalogWithDefault("MB", MessageCatalogConstants.MSG_CAT_TABLET, "MB"),
                        "GB",
                        "TB"
                    };

                    double len = size;
                    int order = 0;
                    // Divides by 1024 until the value drops under 1024 or the largest unit is
                    // reached. For example, 1572864 becomes 1536 at order 1 and then 1.5 at order
                    // 2.
                    while (len >= 1024d && order < sizes.Length - 1)
                    {
                        order++;
                        len /= 1024d;
                    }

                    // Bytes and KB are shown as whole numbers, while MB and above get at most one
                    // decimal. So 1572864 shows as "1.5 MB" and 2048 shows as "2 KB", with the
                    // decimal separator taken from LocalizationUtils.Culture.
                    if (order > 1)
                    {
                        _size = string.Format(LocalizationUtils.Culture, "{0:0.#} {1}", len, sizes[order]);
                    }
                    else
                    {
                        _size = string.Format(LocalizationUtils.Culture, "{0:0} {1}", len, sizes[order]);
                    }
                }
                _sizeInt = size;
            }

        }
    }
}
