/*
 * Declares the delegate type used by DoctorList's events, taking a sender and a dataEventArgs.
 */
namespace DorraBex.DataModel
{
    public delegate void dataEventHandler(object sender, dataEventArgs e);
}
