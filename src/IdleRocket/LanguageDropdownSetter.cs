/*
 * Applies the language picked in a TMP dropdown to the options, the save data and the platform
 * manager, in that order.
 */
using UnityEngine;
using TMPro;
using Melnovia;
using Slash.Unity.DataBind.Core.Presentation;

namespace IdleRocket
{
    public class LanguageDropdownSetter : MonoBehaviour
    {
        public TMP_Dropdown Dropdown;
        public ContextHolder GameContextHolder;

        IdleRocketGameContext gameContext;

        public void ChangeLanguage()
        {
            if(gameContext == null)
            {
                // The game context is fetched on the first call and cached for later ones.
                gameContext = (IdleRocketGameContext) GameContextHolder.Context;
            }
            gameContext.Options.CurrentLanguageInAvailable = Dropdown.value;
            // The dropdown's index is used straight into AvailableLanguages, so the dropdown's
            // entries must be in the same order as that list.
            gameContext.Options.CurrentLanguage = gameContext.Options.AvailableLanguages[Dropdown.value];
            gameContext.Model.SaveData.Language = gameContext.Options.CurrentLanguage;
            MelnoviaMain.Instance.PlatformManager.SetLanguage(gameContext.Model.SaveData.Language);
        }
    }
}
