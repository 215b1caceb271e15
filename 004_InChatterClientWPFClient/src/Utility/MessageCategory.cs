/*
 * Holds one message category's name and count for display. The CategoryName and Count setters
 * raise PropertyChanged so that bound WPF views refresh, while Id and Type change without
 * notifying anyone.
 */
using System.ComponentModel;

namespace InChatter.Client.WPFClient.Utility {
    public class MessageCategory : INotifyPropertyChanged {
        private string _CategoryName;
        private int _Count;

        public string Id { get; set; }
        public string Type { get; set; }
        public string CategoryName {
            get {
                return _CategoryName;
            }
            set {
                _CategoryName = value;
                OnPropertyChanged("CategoryName");
            }
        }
        public int Count {
            get {
                return _Count;
            }
            set {
                _Count = value;
                OnPropertyChanged("Count");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string name) {
            // Copying the handler into a local before the null check means a subscriber removed
            // between the check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(name));
        }

        public  MessageCategory() { Count = 0; }
    }
}
