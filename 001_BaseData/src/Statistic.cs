/*
 * Holds an unsigned count that raises PropertyChanged only when the value really changes.
 * Increment, Reset and cloning all assign through the Stat setter.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;

namespace BaseData
{
    public class Statistic : INotifyPropertyChanged, ICloneable {
        private uint stat;
        public uint Stat
        {
            get { return stat; }
            set
                {
                    // Assigning an equal value fires nothing, so calling Reset when the count is
                    // already 0 raises no event.
                    if (value != this.Stat) {
                        stat = value; NotifyPropertyChanged("Stat");
                    }
                }
        }
        public object Tag { get; set; }

        public Statistic() { }

        protected Statistic(Statistic obj) {
            // The new copy has no subscribers yet, so this assignment raises no event.
            this.Stat = obj.Stat;
            this.Tag = obj.Tag;
        }

        public void Increment() {
            this.Stat++;
        }

        public void Reset() {
            this.Stat = 0;
        }

        private void NotifyPropertyChanged(String info) {
            // The event is null while nothing is subscribed.
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public object Clone()
        {
            return new Statistic(this);
        }
    }


}
