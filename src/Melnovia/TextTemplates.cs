/*
 * Registers a component holding TextMeshProUGUI templates, keyed by text type, for lookup from
 * anywhere. It runs in edit mode, and in play mode Awake hides the whole parent canvas so the
 * templates are not shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Melnovia
{
    [ExecuteInEditMode]
	public class TextTemplates : MonoBehaviour
	{
		public enum TextTypes
		{
			None = -1,
			Custom,
			Regular = 10,
			Condensed = 20,
			Button = 30,
            Header = 40,
            SubHeader = 50,
		}

        public static TextTemplates Instance { get; private set; }

        public TextMeshProUGUI[] Templates;
        Dictionary<TextTypes, TextMeshProUGUI> templatesByType = new Dictionary<TextTypes, TextMeshProUGUI>();

        public void Awake()
        {
            Instance = this;
            if (Application.isPlaying)
            {
                Debug.LogWarning("TemplateCanvas is active!");
                var c = transform.GetComponentInParent<Canvas>();
                c.gameObject.SetActive(false);
            }
        }
        public static TextMeshProUGUI GetTemplateByType(TextTypes t)
        {
            // Returns null when no instance exists or the type has no entry.
            if(Instance != null && Instance.templatesByType.ContainsKey(t))
                return Instance.templatesByType[t];
            return null;
        }

        public static bool IsTemplate(TextMeshProUGUI t)
        {
            // With no instance registered, every text counts as a template.
            return Instance == null || Instance.Templates.Contains(t);
        }
    }
}
