/*
 * Hands the XML straight to DataPaser and overrides validate2 with an empty body.
 */
namespace DorraBex.DataParse
{
    public class WelcomePaser:DataPaser
    {
        protected override void validate2()
        {
           
        }
        public WelcomePaser(string xml)
            : base(xml)
        {

        }
    }
}
