/*
 * Passes XML to the DataPaser constructor and overrides validate2 with an empty body.
 */
using System;

namespace DorraBex.DataParse
{
    class BasedPaser : DataPaser
    {
        public BasedPaser(String xml)
            : base(xml)
        {
        }

        protected override void validate2()
        {
        }
    }
}
