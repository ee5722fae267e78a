/*
 * Parser over DataPaser that adds no validation and no reading methods of its own.
 */
using DorraBex.DataModel;

namespace DorraBex.DataParse
{    
    class HintPaser:DataPaser
    {
        protected override void validate2()
        {
 
        }
        public HintPaser(string xml)
            : base(xml)
        {

        }

    }
}
