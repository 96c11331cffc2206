/*
 * Keeps a list of TSQuery objects plus one selected query. Each add, insert, remove, clear and
 * replace runs inside the collection's AseCriticalSection, and QueryCollectionChanged is raised
 * only after leaving it. Setting SelectedQuery raises QueryCollectionSelectionChanged; removing
 * the selected query clears the selection, and Clear resets it in every case. The two EventArgs
 * classes carry the action and the query, which is null for bulk changes.
 */
using System;
using System.Xml.Serialization;

namespace BaseData
{
    [Serializable()]
    public class QueryCollection : ListCollection<TSQuery>
    {
        /// <summary>
        /// One instance guards every mutation below; it is created in the constructor and not
        /// replaced.
        /// </summary>
        private AseCriticalSection criticalSection;

        public QueryCollection()
        {
	        this.criticalSection = new AseCriticalSection();
        }

        private TSQuery selectedQuery;
        /// <summary>
        /// XmlIgnore keeps the selection out of serialized output. The setter raises the event on
        /// every assignment, including null or the same query, and does not check that the query is
        /// in the list.
        /// </summary>
        [XmlIgnore]
        public TSQuery SelectedQuery
        {
	        get { return this.selectedQuery; }
	        set
            {
                this.selectedQuery = value;
                if (this.QueryCollectionSelectionChanged != null)
                {
                    this.QueryCollectionSelectionChanged(this, new QueryListSelectionChangedEventArgs(SelectedQuery));
                }
	        }
        }

        /// <summary>
        /// Declared with new, so these members hide the base versions: a call through a
        /// ListCollection&lt;TSQuery&gt; reference runs the base method and raises none of these
        /// events.
        /// </summary>
        public new void Add(TSQuery query)
        {
            this.criticalSection.EnterCS();
            base.Add(query);
            this.criticalSection.LeaveCS();
            if (this.QueryCollectionChanged != null)
            {
                this.QueryCollectionChanged(this, 
                    new QueryCollectionChangedEventArgs(QueryListAction.Add, query));
            }
        }

        /// <summary>
        /// One event covers the whole range, with Action Add and a null Query, so handlers cannot
        /// tell from the arguments which queries arrived.
        /// </summary>
        public new void AddRange(System.Collections.Generic.IEnumerable<TSQuery> queries)
        {
            this.criticalSection.EnterCS();
            base.AddRange(queries);
            this.criticalSection.LeaveCS();
            if (this.QueryCollectionChanged != null)
            {
                this.QueryCollectionChanged(this, 
                    new QueryCollectionChangedEventArgs(QueryListAction.Add, null));
            }
        }

        public new void Insert(int index, TSQuery query)
        {
            // An index equal to Count appends. A negative index reaches the base call.
            if (index <= this.Count)
            {
                this.criticalSection.EnterCS();
                try
                {
                    base.Insert(index, query);
                }
                finally
                {
                    this.criticalSection.LeaveCS();
                }
                if (this.QueryCollectionChanged != null)
                {
                    this.QueryCollectionChanged(this, 
                        new QueryCollectionChangedEventArgs(QueryListAction.Add, query));
                }
            }
        }

        public new void RemoveAt(int index)
        {
            // An out-of-range index is ignored, with no exception and no event. The selection is
            // cleared before removal while the section is held, so selection handlers run inside
            // it.
            if (index >= 0 && index < this.Count)
            {
                this.criticalSection.EnterCS();
                TSQuery query = base[index];
                if (this.SelectedQuery == query)
                {
                    this.SelectedQuery = null;
                }
                base.RemoveAt(index);
                this.criticalSection.LeaveCS();
                if (this.QueryCollectionChanged != null)
                {
                    this.QueryCollectionChanged(this, new QueryCollectionChangedEventArgs(QueryListAction.Remove, query));
                }
            }
        }

        public new bool Remove(TSQuery query)
        {
            // The selection is cleared before the lookup and outside the section. The Remove event
            // fires whether or not base.Remove found the query, so the returned bool is the only
            // sign of success.
            if (this.SelectedQuery == query)
            {
                this.SelectedQuery = null;
            }
            this.criticalSection.EnterCS();
            bool check = base.Remove(query);
            this.criticalSection.LeaveCS();
            if (this.QueryCollectionChanged != null)
            {
                this.QueryCollectionChanged(this, new QueryCollectionChangedEventArgs(QueryListAction.Remove, query));
            }
            return check;
        }

        public new void Clear()
        {
            // Reports Refresh with a null query, not Cleared, and always resets the selection,
            // raising QueryCollectionSelectionChanged even when it was already null.
            this.criticalSection.EnterCS();
            base.Clear();
            this.SelectedQuery = null;
            this.criticalSection.LeaveCS();
            if (this.QueryCollectionChanged != null)
            {
                this.QueryCollectionChanged(this, 
                    new QueryCollectionChangedEventArgs(QueryListAction.Refresh, null));
            }
        }

        /// <summary>
        /// As an override rather than new, this runs whenever the base dispatches to SetItem; it
        /// reports Replace with a null query, so listeners reread the list to see the new item.
        /// </summary>
        protected override void SetItem(int index, TSQuery item)
        {
            this.criticalSection.EnterCS();
            base.SetItem(index, item);
            this.criticalSection.LeaveCS();
            if (this.QueryCollectionChanged != null)
            {
                this.QueryCollectionChanged(this, new QueryCollectionChangedEventArgs(QueryListAction.Replace, null));
            }
        }

        public event EventHandler<QueryCollectionChangedEventArgs> QueryCollectionChanged;

        public event EventHandler<QueryListSelectionChangedEventArgs> QueryCollectionSelectionChanged;
    }

    public class QueryCollectionChangedEventArgs : EventArgs
    {
        QueryListAction action;
        public QueryListAction Action
        {
            get { return this.action; }
            set { this.action = value; }
        }

        TSQuery query;
        public TSQuery Query
        {
            get { return this.query; }
            set { this.query = value; }
        }

        public QueryCollectionChangedEventArgs(QueryListAction action, TSQuery query)
        {
            Action = action;
            Query = query;
        }
    }

    /// <summary>
    /// The query is fixed at construction; unlike QueryCollectionChangedEventArgs it has no setter.
    /// </summary>
    public class QueryListSelectionChangedEventArgs : EventArgs
    {
        public QueryListSelectionChangedEventArgs(TSQuery query)
        {
	        this.query = query;
        }

        private TSQuery query;
        public TSQuery Query
        {
            get { return this.query; }
        }
    }
}
