/*
 * Keeps named chains of handlers on an abstract data object and lets subclasses fire a chain
 * through InvokeEvent. Keys are upper-cased on every call, so "load" and "LOAD" share one chain.
 */
using System;
using System.Collections.Generic;
namespace DorraBex.DataModel
{
    public abstract class InvokedableData
    {
        /// <summary>
        /// A key can stay mapped to null after its last handler is removed.
        /// </summary>
        protected Dictionary<string, dataEventHandler> eventpool;
        public InvokedableData()
        {
            eventpool = new Dictionary<string, dataEventHandler>();
        }
        public abstract bool loaddata(string xml, out string hint);
        public void addEvent(dataEventHandler fun, string Key)
        {
            // A null Key throws here.
            string key = Key.ToUpper();
            if (eventpool.ContainsKey(key))
            {
                dataEventHandler x;
                eventpool.TryGetValue(key, out x);
                // Delegates are immutable, so the combined chain must be stored back into the
                // table.
                x += fun;
                eventpool.Remove(key);
                eventpool.Add(key, x);
            }
            else
            {
                dataEventHandler x = null;
                x += fun;
                eventpool.Add(key, x);
            }
        }
        public void killEvent(dataEventHandler fun, string Key)
        {
            string key = Key.ToUpper();
            if (eventpool.ContainsKey(key))
            {
                dataEventHandler x;
                eventpool.TryGetValue(key, out x);
                // Only the last matching occurrence is removed, and an unregistered handler leaves
                // the chain as it is.
                x -= fun;
                eventpool.Remove(key);
                eventpool.Add(key, x);
            }
        }
        protected void InvokeEvent(string Key, object Arg)
        {
            dataEventHandler x;
            string key = Key.ToUpper();
            // The null check skips keys whose handlers have all been removed.
            if (eventpool.TryGetValue(key, out x) && x != null)
            {
                dataEventArgs ARG = new dataEventArgs();
                ARG.value = Arg;
                // Handlers run synchronously in the order they were added, with this object as
                // sender.
                x(this, ARG);
            }
        }
    }
}
