/*
 * The adverts screen on PC, which asks the user the questions of the adverts handler.
 */
using RefresherCore.Classes;

namespace RefresherCore.Interfaces
{
    public interface IAdvertentiesView
    {
        void HandleDialog(UserDialog dialog);
    }
}
