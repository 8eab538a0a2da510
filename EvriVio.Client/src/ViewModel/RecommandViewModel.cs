/*
 * Declares a view model class with an empty constructor and nothing else.
 */
namespace EvriVio.Client.ViewModel
{
    class RecommandViewModel
    {
        public RecommandViewModel()
        {
        }
    }
}
