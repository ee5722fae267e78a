/*
 * Event arguments carrying two untyped objects: value holds the payload, such as the Doctor sent
 * by DoctorList, and state holds anything extra.
 */
using System;

namespace DorraBex.DataModel
{
    public class dataEventArgs : EventArgs
    {
        private Object _value;

        public Object value
        {
            get { return _value; }
            set { _value = value; }
        }

        private Object _state;

        public Object state
        {
            get { return _state; }
            set { _state = value; }
        }
    }
}
