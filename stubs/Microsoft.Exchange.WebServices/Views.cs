// Stand-in for the EWS Managed API: views and search filters.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class ViewBase
    {
        internal ViewBase() { }

        public PropertySet PropertySet { get; set; }
    }

    public abstract class PagedView : ViewBase
    {
        internal PagedView(int pageSize)
        {
            if (pageSize <= 0) throw new ArgumentException("The value must be greater than 0.", nameof(pageSize));
            PageSize = pageSize;
        }

        /// <summary>
        /// This setter stores any value, while the library's setter throws an ArgumentException for
        /// zero or less; here only the constructor checks.
        /// </summary>
        public int PageSize { get; set; }
        /// <summary>
        /// A negative offset is stored here, where the library's setter rejects it with an
        /// ArgumentException.
        /// </summary>
        public int Offset { get; set; }
        public OffsetBasePoint OffsetBasePoint { get; set; }
    }

    public sealed class ItemView : PagedView
    {
        public ItemView(int pageSize) : base(pageSize) { }

        public ItemTraversal Traversal { get; set; }
    }

    public sealed class FolderView : PagedView
    {
        public FolderView(int pageSize) : base(pageSize) { }

        public FolderTraversal Traversal { get; set; }
    }

    public sealed class ConversationIndexedItemView : PagedView
    {
        public ConversationIndexedItemView(int pageSize) : base(pageSize) { }
    }

    public sealed class PeopleIndexedItemView : PagedView
    {
        public PeopleIndexedItemView(int pageSize) : base(pageSize) { }
    }

    public sealed class CalendarView : ViewBase
    {
        public CalendarView(DateTime startDate, DateTime endDate)
        {
            StartDate = startDate;
            EndDate = endDate;
        }

        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int? MaxItemsReturned { get; set; }
        public ItemTraversal Traversal { get; set; }
    }

    public sealed class Grouping
    {
        public PropertyDefinitionBase GroupOn { get; set; }
        public SortDirection SortDirection { get; set; }
    }

    public abstract class SearchFilter
    {
        internal SearchFilter() { }

        public abstract class PropertyBasedFilter : SearchFilter
        {
            internal PropertyBasedFilter(PropertyDefinitionBase propertyDefinition) { PropertyDefinition = propertyDefinition; }

            public PropertyDefinitionBase PropertyDefinition { get; set; }
        }

        public abstract class RelationalFilter : PropertyBasedFilter
        {
            internal RelationalFilter(PropertyDefinitionBase propertyDefinition, object value) : base(propertyDefinition) { Value = value; }

            public object Value { get; set; }
        }

        public sealed class IsEqualTo : RelationalFilter
        {
            public IsEqualTo(PropertyDefinitionBase propertyDefinition, object value) : base(propertyDefinition, value) { }
        }
    }
}
