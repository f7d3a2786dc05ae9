using System.Collections.Generic;
using Gameplay;
using UnityEngine;
using UnityEngine.UI;
using Dordevel.Helpers.Extensions;

namespace UI.Gameplay
{
    /// <summary>
    /// A label per crowd, in rating order: the crowd's size in its player's skin colour.
    /// </summary>
    public class ScoresBar : MonoBehaviour
    {
        [SerializeField] private Transform itemsPlace = default;

        private List<Text> items;
        private CrowdController crowds;

        public void Init(CrowdController crowds)
        {
            this.crowds = crowds;
        }

        private void LateUpdate()
        {
            if (crowds == null)
            {
                return;
            }
            var rated = crowds.RatedCrowds;
            for (int i = 0; i < rated.Count; i++)
            {
                var item = itemsPlace.GetChildOrClone(i, ref items);
                item.text = rated[i].Count.ToString();
                item.color = rated[i].Player.User.Skin.Color;
            }
        }
    }
}
