namespace Uurnog
{
    using DravaVia;
    using UnityEngine;

    /* Manages the credits. */
    public class CreditsManager : OctopusManagerBase
    {
        // A group of credits, both the header and its children.
        [System.Serializable]
        public class CreditGroup
        {
            public string header;
            public string[] credits;
            /// <summary>
            /// When sort is true, the credits in this group are meant to be shown in sorted order.
            /// </summary>
            public bool sort = true;
        }

        // An array of credit groups to display.
        public CreditGroup[] creditGroups;

        // The maximum number of lines to display on one page.
        public int maxLines = 12;

        // The weight of one group when considering time per page.
        public float timeWeightPerGroup = 5;

        // The weight of one credit when considering time per page.
        public float timeWeightPerCredit = 1;

        /*==============================================================================================================
        OctopusManagerBase Functions
        ==============================================================================================================*/

        /* Do nothing on awake. */
        public override void OnAwake()
        { }
    }
}
