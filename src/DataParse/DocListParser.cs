/*
 * Declares an empty parser class with only a parameterless constructor.
 */
using DorraBex.DataModel;

namespace DorraBex.DataParse
{
    class DocListParser
    {
        public DocListParser()
        {

        }
    }
}
