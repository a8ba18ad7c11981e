/*
 * Holds two start-up flags about clients.
 */
namespace Most.UI.Model
{
    public class ClientsStatusModel
    {
        private bool isFirstStart;
        private bool hasClients;

        public bool IsFirstStart
        {
            get => isFirstStart;
            // The equality check only guards the assignment. No change event is raised, so bound
            // views do not see updates made after binding.
            set
            {
                if (isFirstStart != value)
                {
                    isFirstStart = value;
                }
            }
        }

        public bool HasClients
        {
            get => hasClients;
            set
            {
                if (hasClients != value)
                {
                    hasClients = value;
                }
            }
        }

    }
}
