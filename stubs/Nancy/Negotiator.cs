// Stand-in for Nancy's content negotiation: a model, per-media-range models and a view name.
using System;
using System.Collections.Generic;

namespace Nancy.Responses.Negotiation
{
    /// <summary>
    /// Built without a NancyContext, unlike Nancy's Negotiator, whose constructor requires one.
    /// </summary>
    public class Negotiator
    {
        internal object Model { get; private set; }
        internal string ViewName { get; private set; }
        internal readonly Dictionary<string, object> MediaRangeModels = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public Negotiator WithModel(object model)
        {
            Model = model;
            return this;
        }

        public Negotiator WithMediaRangeModel(string mediaRange, object model)
        {
            MediaRangeModels[mediaRange] = model;
            return this;
        }

        public Negotiator WithView(string viewName)
        {
            ViewName = viewName;
            return this;
        }
    }
}
