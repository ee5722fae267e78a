/*
 * Passes XML to the DataPaser constructor; its validate2 override is empty, so it adds no checks.
 */
using System;

namespace DorraBex.DataParse
{
    public class PersonalCfgParser : DataPaser
    {
        public PersonalCfgParser(String xml)
            : base(xml)
        {

        }

        protected override void validate2()
        {
            
        }
    }
}
