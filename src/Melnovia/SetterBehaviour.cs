/*
 * Collects data-bind setters, providers and a command that tie bound values to UI state:
 * visibility by position, sprites, colors, audio, floating text, localization, popups and
 * scrollbars. Each setter receives a new bound value through OnValueChanged and applies it to its
 * Target. The two providers compute Value on demand and push it through OnValueChanged from
 * UpdateValue. Several classes keep their current DOTween sequence in a field so that a later
 * value can kill it before starting another. The localized provider and the text setter poll the
 * current language each frame and recompute when it changes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;
using DG.Tweening;
using Slash.Unity.DataBind.Core.Presentation;
using Slash.Unity.DataBind.UI.Unity;
using Slash.Unity.DataBind.UI.Unity.Commands;
using Slash.Unity.DataBind.Foundation.Setters;
using System.Collections.Generic;
using System.Text;
using System;
using UIWidgets;
using Lean;

namespace Melnovia
{
	/* ---------- ACTIVE SETTER --------- */
	[AddComponentMenu("Data Bind/Foundation/Setters/[DB] Active Setter By Positioning")]
	public class ActiveSetterByPositioning : GameObjectSingleSetter<bool>
	{
		/// <summary>
		/// Far-away local position that hides the target while it stays active; it also marks that
		/// the target is currently hidden.
		/// </summary>
		private Vector3 OFFSCREEN_POS = new Vector3(10000f, 10000);
		private Vector3 originalPosition;

		public void Awake()
		{
			base.Awake();
			// The object is kept active, so visibility is expressed only by moving it.
			Target.SetActive(true);
		}

		protected override void OnValueChanged(bool newValue)
		{
			if (newValue)
			{
				// Restores only when actually hidden, so a true value while visible leaves the
				// current position alone.
				if (Target.transform.localPosition.Equals(OFFSCREEN_POS))
				{
					Target.transform.localPosition = originalPosition;
				}
			}
			if (!newValue)
			{
				// Without this check, false arriving twice would save the off-screen position as
				// the original and lose the real one.
				if (!Target.transform.localPosition.Equals(OFFSCREEN_POS))
				{
					originalPosition = Target.transform.localPosition;
					Target.transform.localPosition = OFFSCREEN_POS;
				}
			}
		}
	}

	/* ---------- IMAGE SPRITE SETTER --------- */
	public class ImageSpriteSetter : ComponentSingleSetter<Image, Sprite>
	{
		/// <summary>
		/// Alpha the image had before a null sprite made it transparent; starts fully opaque.
		/// </summary>
		private float alpha = 1f;
		
		protected override void OnValueChanged(Sprite newValue)
		{
			Target.sprite = newValue;
			var c = Target.color;
			// A null sprite zeroes alpha and saves the old value, and a later sprite restores it
			// only while alpha is still zero. Example: alpha 0.6, null arrives, 0.6 is saved and
			// alpha becomes 0; a sprite arrives and alpha returns to 0.6.
			if (newValue == null && c.a != 0f)
			{
				alpha = c.a;
				Target.color = new Color(c.r, c.g, c.b, 0f);
			}
			else if (newValue != null && c.a == 0f)
				Target.color = new Color(c.r, c.g, c.b, alpha);
		}
	}
}

namespace IdleRocket
{
	public class ImageSpriteSetterWithSameAlpha : ComponentSingleSetter<Image, Sprite>
	{
		protected override void OnValueChanged(Sprite newValue)
		{
			Target.sprite = newValue;
			var c = Target.color;
			// A later non-null sprite leaves alpha unchanged, unlike the variant that saves and
			// restores it.
			if (newValue == null)
				Target.color = new Color(c.r, c.g, c.b, 0f);
		}
	}
}

namespace Melnovia
{
	/* ---------- MONEY STRING FORMATTER --------- */
	public class MoneyStringFormatter : DataProvider
	{
		public DataBinding Number;
		public LocaHelper.ExponentSystem ExponentSystem = LocaHelper.ExponentSystem.preferred;
		public bool IsMoney = true;
		public int Digits = 1;
		public bool ForcePercent = false;
		public bool Floor = false;

		/// <summary>
		/// Reading Value recomputes from the binding first, so the returned string matches the
		/// latest number.
		/// </summary>
		public override object Value
		{
			get
			{
				this.updateValueFromBinding();
				return currentValueString;
			}
		}

		protected virtual void Awake()
		{
			this.AddBinding(this.Number);
		}

		private void updateValueFromBinding()
		{
			// Anything other than a boxed double, such as an int or float, yields an empty string.
			if (this.Number?.Value == null || !(this.Number.Value is double)) 
			{
				this.currentValueString = string.Empty;
				return;
			}
			
			// Only update if number changed
			double number = (double) this.Number.Value;
			// Rounding before comparing means nearby values share one string: 12.3 and 12.4 both
			// become 12, and with Floor set 12.9 also becomes 12.
			if (this.Floor)
				number = Math.Floor(number);
			else
				number = Math.Round(number);
			// The string is rebuilt only when the rounded number differs from the last one
			// formatted.
			if (this.currentNumber != number) 
			{
				this.valueChangedSinceLastUpdate = true;
				this.currentNumber = number;
				this.currentValueString = LocaHelper.AsExponentialString(number, IsMoney, ExponentSystem, ForcePercent, 2, Digits, !Floor, false);
			}
		}

		protected override void UpdateValue()
		{
			// The flag is read before Value recomputes, so it reflects earlier reads; when set,
			// listeners get null before the string.
			if (this.valueChangedSinceLastUpdate) 
				this.OnValueChanged(null);
			this.OnValueChanged(this.Value);
		}

		/// <summary>
		/// Starting at Double.MinValue makes the first valid number count as changed.
		/// </summary>
		private double currentNumber = Double.MinValue;
		private StringBuilder moneyStringBuilder = new StringBuilder(50);
		private string currentValueString;
		private bool valueChangedSinceLastUpdate = true;
	}

	/* ---------- FAILCOLOR SETTER --------- */
	public class FailColorSetter : ComponentSingleSetter<TextMeshProUGUI, bool>
	{
		public Color OkColor = Color.white;
		public Color FailColor = Color.red;
		public float FlashDuration = 0.3f;
		public bool FlashAlpha = true;
		/// <summary>
		/// Bound value that triggers a flash: true flashes and plays the fail sound, while false or
		/// non-bool values do nothing.
		/// </summary>
		public DataBinding Flash;

		private Sequence sequence;
		
		protected override void Awake()
		{
			base.Awake();
			this.AddBinding(this.Flash);
			// Subscribed by hand; OnDestroy undoes both the handler and the binding.
			this.Flash.ValueChanged += this.OnFlash;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			this.Flash.ValueChanged -= this.OnFlash;
			this.RemoveBinding(this.Flash);
		}
		
		private void doFlash(bool fail)
		{
			if (FlashAlpha)
			{
				// Alpha mode hides the text on fail steps and shows it otherwise; color mode
				// switches between FailColor and OkColor.
				Target.alpha = fail ? 0 : 1;
			}
			else
			{
				Target.color = fail ? FailColor : OkColor;
			}
		}

		protected void OnFlash(object o)
		{
			if (o == null || !(o is bool))
				return;
			bool fail = (bool)o;
			// The flash spans five equal steps. With FlashDuration 0.3 each step is 0.06 s: fail
			// look at 0, normal at 0.06, fail at 0.12, normal at 0.18, fail at 0.24, and the bound
			// value is applied at 0.3.
			float flashStepDuration = FlashDuration / 5;
			if (fail)
			{
				doFlash(true);
				sequence = DOTween.Sequence();
				sequence.InsertCallback((0 + 1) * flashStepDuration, () => { doFlash(false); });
				sequence.InsertCallback((0 + 2) * flashStepDuration, () => { doFlash(true); });
				sequence.InsertCallback((0 + 3) * flashStepDuration, () => { doFlash(false); });
				sequence.InsertCallback((0 + 4) * flashStepDuration, () => { doFlash(true); });
				// The last step re-applies the bound value, with non-bool treated as false, and
				// that call also kills and clears this sequence.
				sequence.InsertCallback((0 + 5) * flashStepDuration, () => { OnValueChanged((Data.Value is bool ? (bool) Data.Value : false)); });
				
				SoundManager.PlaySound("Fail");
			}
		}

		protected override void OnValueChanged(bool newValue)
		{
			// Stops any running flash first so its pending callbacks cannot overwrite the color
			// set here.
			if (sequence != null)
			{
				sequence.Kill();
				sequence = null;
			}
			if (newValue)
				Target.color = FailColor;
			else
				Target.color = OkColor;
		}
	}

	/* ---------- RAW IMAGE SPRITE SETTER --------- */
	[AddComponentMenu("Data Bind/UnityUI/Setters/[DB] Raw Image Sprite Setter (Unity)")]
	public class RawImageSpriteSetter : ComponentSingleSetter<RawImage, Sprite>
	{
		protected override void OnValueChanged(Sprite newValue)
		{
			// A null sprite clears the texture.
			Target.texture = newValue != null ? newValue.texture : null;
		}
	}

	/* ---------- AUDIO CLIP SETTER --------- */
	public class AudioSourceClipSetter : ComponentSingleSetter<AudioSource, string>
	{
		protected override void OnValueChanged(string bundleName)
		{
			// Tries the item's .mp3 under its folder first, then the .wav when nothing loads.
			var path = "Assets/Items/" + bundleName + "/Music.mp3";
			var clip = AssetBundleLoader.LoadAudioClip(path);
			if (clip == null)
			{
				path = "Assets/Items/" + bundleName + "/Music.wav";
				clip = AssetBundleLoader.LoadAudioClip(path);
			}
			
			if (clip != null)
			{
				// Restarts only when the clip differs or the source is stopped, so the same name
				// arriving again keeps the track running; if neither file loads, playback is left
				// as it is.
				if (Target.clip != clip || !Target.isPlaying)
				{
					Target.clip = clip;
					Target.Play();
				}
			}
		}
	}

	/* ---------- AUDIO ENABLED SETTER --------- */
	public class AudioSourceEnabledSetter : ComponentSingleSetter<AudioSource, bool>
	{
		public AudioClip Music;

		protected override void OnValueChanged(bool playMusic)
		{
			if (Music != null)
			{
				// Does nothing without Music. True starts Music unless it is already playing;
				// false stops whatever is playing.
				if (Target.clip != Music || !Target.isPlaying)
				{
					if (playMusic)
					{
						Target.clip = Music;
						Target.Play();
						Debug.Log("Play music");
					}
				}
				if (!playMusic && Target.isPlaying)
				{
					Target.Stop();
					Debug.Log("Stop music");
				}
			}				
		}
	}
	
	/* ---------- ON BUTTON PRESSED - TEXT ANIMATION --------- */
	public class OnButtonClickedTextAnimation : SingleSetter<string>
	{
		/// <summary>
		/// Upward travel, multiplied by the canvas scale factor.
		/// </summary>
		const float yMove = 70f;
		/// <summary>
		/// Spawn offset above the cursor, multiplied by the scale factor and the root's y scale.
		/// </summary>
		static Vector3 START_OFFSET = new Vector3(0f, 50f, 0f);
		
		public Button Button;
		public float Duration = 0.5f;
		public TextPool Pool;
		
		/// <summary>
		/// Latest bound string; null or empty makes clicks spawn nothing.
		/// </summary>
		private string textToShow;
		
		private Transform rootTransform;

		protected override void Awake()
		{				
			base.Awake();
			
			var scaler = GetComponentInParent<DpCanvasScaler>();
			// Without a scaler in the parents, a factor of 1 replaces the root's y scale.
			rootTransform = scaler != null ? scaler.transform : null;
		}
		
		protected override void OnEnable()
		{
			base.OnEnable();
			// The listener exists only while enabled, so a disabled component ignores clicks.
			Button.onClick.AddListener(onClick);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			Button.onClick.RemoveListener(onClick);
		}

		private void onClick()
		{
			if (string.IsNullOrEmpty(textToShow))
				return;
			var item = Pool.PopInstance();
			if (item == null)
				return;

			var label = item.GetComponent<TextMeshProUGUI>();
			label.text = textToShow;
			// Pooled labels are reused, so text and scale are reset on every pop.
			item.transform.localScale = Vector3.one;
			// Example: scale factor 2 and root y scale 0.5 place the label 50 units above the
			// mouse (50 × 2 × 0.5).
			item.transform.position = Input.mousePosition + START_OFFSET * DpCanvasScaler.CurrentScaleFactor * ((rootTransform != null) ? rootTransform.localScale.y : 1f);
			var sequence = DOTween.Sequence();
			// Rises yMove times the scale factor over Duration, and the appended callback returns
			// the label to the pool afterwards.
			sequence.Append(item.transform.DOLocalMoveY(item.transform.localPosition.y + yMove * DpCanvasScaler.CurrentScaleFactor, Duration).SetEase(Ease.InCubic));
			sequence.AppendCallback(()=>
			{
				Pool.PushInstance(item);
			});
		}

		protected override void OnValueChanged(string newValue)
		{
			textToShow = newValue;
		}

	}

	/*---------- LIST VIEW ICONS SELECTION SETTER --------- */
	public class ListViewIconsSelectionSetter : ComponentSingleSetter<ListViewIcons, int>
	{
		protected override void OnValueChanged(int newValue)
		{
			this.Target.SelectedIndex = newValue;
		}
	}

	/* ---------- LOCALIZED STRING DATA PROVIDER --------- */
	public class LocalizedStringDataProvider : DataProvider
	{
		public DataBinding Phrase;

		private string currentLanguage;

		public override object Value
		{
			get
			{
				var phrase = this.Phrase.Value as string;
				// When no translation comes back, the raw phrase is returned instead.
				return LeanLocalization.GetTranslationText(phrase, true) ?? phrase;
			}
		}

		protected void Awake()
		{
			// Captures the language before the first push, so Update recomputes only on later
			// switches.
			currentLanguage = LeanLocalization.Instance.CurrentLanguage;
			this.AddBinding(this.Phrase);
			this.UpdateValue();
		}

		protected override void UpdateValue()
		{
			this.OnValueChanged(this.Value);
		}

		public void Update()
		{
			// Polls the language every frame and pushes the translated value again when it
			// changes.
			if (currentLanguage.Equals(LeanLocalization.Instance.CurrentLanguage) == false)
			{
				currentLanguage = LeanLocalization.Instance.CurrentLanguage;
				this.UpdateValue();
			}
		}
	}

	/* ---------- POPUP OPEN ANIMATION --------- */
	public class PopupOpenAnimation : ComponentSingleSetter<RectTransform, bool>
	{
		/// <summary>
		/// Closed panels shrink to this scale rather than to zero.
		/// </summary>
		private const float MIN_SCALE = 0.001f;

		public RectTransform ButtonPos;
		public RectTransform PanelBG;
		public float Duration = 0.5f;
		/// <summary>
		/// When true, a closed panel stays active and is parked off-screen; otherwise it is
		/// deactivated.
		/// </summary>
		public bool KeepActive;

		private Vector3 MIN_SCALE_VECTOR = new Vector3(MIN_SCALE, MIN_SCALE);
		private Vector3 OFFSCREEN_POS = new Vector3(10000f, 10000);

		private Sequence currentSequence;

		/// <summary>
		/// Limits the initial hide in Awake to a single run per instance.
		/// </summary>
		private bool firstStart = true;
		private bool openAnimIsPlaying;
		private bool closeAnimIsPlaying;
		/// <summary>
		/// Countdown reset to Duration + 0.5 on each value change; once below zero, Update
		/// completes any animation still flagged as playing.
		/// </summary>
		private float timeToForceFinish;

		protected void Awake()
		{
			if (firstStart)
			{
				if (KeepActive)
				{
					PanelBG.gameObject.SetActive(true);
					PanelBG.position = OFFSCREEN_POS;
				}
				else
				{
					PanelBG.gameObject.SetActive(false);
				}

				firstStart = false;
			}

			base.Awake();
		}

		protected void Update()
		{
			//in case DOTween was paused ingame due to frame freezes and the animation can not end
			if (timeToForceFinish < 0)
				finishAnimsWhenNeeded();
			else
				timeToForceFinish -= Time.deltaTime;
		}

		private void finishOpenAnim()
		{
			PanelBG.localScale = Vector2.one;
			// Open end state: full scale at half the screen width and height.
			PanelBG.position = new Vector3(Screen.width / 2, Screen.height / 2);
			finishAnim();
			openAnimIsPlaying = false;
		}

		private void finishCloseAnim()
		{
			if (KeepActive)
			{
				PanelBG.localScale = MIN_SCALE_VECTOR;
				PanelBG.position = OFFSCREEN_POS;
			}
			else
			{
				PanelBG.gameObject.SetActive(false);
			}
			finishAnim();
			closeAnimIsPlaying = false;
		}

		private void finishAnim()
		{
			if (currentSequence.IsPlaying())
				currentSequence.Kill();
			currentSequence = null;
		}

		private void finishAnimsWhenNeeded()
		{
			if (openAnimIsPlaying)
				finishOpenAnim();
			if (closeAnimIsPlaying)
				finishCloseAnim();
		}
		
		protected override void OnValueChanged(bool newValue)
		{
			// Snaps any unfinished animation to its end state, so a new value never starts from a
			// mid-tween pose.
			finishAnimsWhenNeeded();

			// Example: Duration 0.5 allows 1.0 s before Update forces completion.
			timeToForceFinish = Duration + 0.5f;

			if (newValue)
			{
				// Activated before tweening so the panel is visible while opening even when
				// KeepActive is false.
				PanelBG.gameObject.SetActive(true);
				openAnimIsPlaying = true;
				PanelBG.localScale = MIN_SCALE_VECTOR;
				PanelBG.position = ButtonPos.position;
				currentSequence = DOTween.Sequence();
				currentSequence.Insert(0f,
					PanelBG.DOScale(1, Duration).SetEase(Ease.InQuart));
				currentSequence.Insert(0f,
					PanelBG.DOMove(new Vector3(Screen.width / 2, Screen.height / 2), Duration).SetEase(Ease.InQuart));
				// Runs after both parallel tweens end at Duration, fixing the exact final state.
				currentSequence.AppendCallback(finishOpenAnim);
			}
			else
			{
				// Closing shrinks toward the button; parking or deactivating happens only in
				// finishCloseAnim.
				closeAnimIsPlaying = true;
				currentSequence = DOTween.Sequence();
				currentSequence.Insert(0f,
					PanelBG.DOScale(MIN_SCALE, Duration).SetEase(Ease.OutQuart));
				currentSequence.Insert(0f,
					PanelBG.DOMove(ButtonPos.position, Duration).SetEase(Ease.OutQuart));
				currentSequence.AppendCallback(finishCloseAnim);
			}
		}
	}
	
	/* ---------- SCROLLBAR POSITION SETTER --------- */
	public class ScrollBarPositionSetter : ComponentSingleSetter<Scrollbar, float>
	{
		protected override void OnValueChanged(float newValue)
		{
			// Negative values are ignored, leaving the scrollbar where it is.
			if (newValue >= 0)
				Target.value = newValue;
		}
	}
	
	/* ---------- RIGHT CLICK COMMAND --------- */
	[AddComponentMenu("Data Bind/UnityUI/Commands/Right Click Command (Unity)")]
	public class RightClickCommand : UnityEventCommand<Button>, IPointerClickHandler
	{
		public UnityEvent RightClick = new UnityEvent();
		
		public void OnPointerClick(PointerEventData eventData)
		{
			// Only right clicks raise RightClick and play the click sound.
			if (eventData.button == PointerEventData.InputButton.Right)
			{
				RightClick.Invoke();
				SoundManager.PlaySound("ButtonClick");
			}
		}
		
		protected override UnityEvent GetEvent(Button target)
		{
			// Ignores the target and hands back RightClick.
			return this.RightClick;
		}
	}
	
	/* ---------- SOUND ON CHANGE PLAYER --------- */
	public class SoundOnChangePlayer : ComponentSingleSetter<RectTransform, object>
	{
		public AudioClip AudioClip;

		public new void Start()
		{
			base.Start();
		}

		protected override void OnValueChanged(object newValue)
		{
			// Any new value plays the clip; the value itself is unused.
			SoundManager.PlaySound(AudioClip);
		}
	}
	
	
	
	/* ---------- TEXTMESHPRO TEXT SETTER --------- */
	[ExecuteInEditMode]
	public class TextMeshProTextSetter : ComponentSingleSetter<TextMeshProUGUI, string>
	{
		public TextTemplates.TextTypes TextType = TextTemplates.TextTypes.Regular;
		/// <summary>
		/// When set, the bound string is a localization key whose translation is shown, falling
		/// back to the key itself.
		/// </summary>
		public bool IsLocaKey;
		/// <summary>
		/// Zero or less shows text at once; a positive value reveals it piece by piece at this many
		/// seconds per piece.
		/// </summary>
		public float SecondsPerCharacter;
		
		private string currentLanguage;
		private string currentValue;
		private Sequence sequence;
		private List<string> character = new List<string>();
		private int currentSequenceStep;
		private string[] characterArray;
		
		protected override void Awake()
		{
			currentLanguage = LeanLocalization.GetInstance().CurrentLanguage;
			// An empty constant binding takes the text already in the component, so the authored
			// label becomes the bound value.
			if (Data.Type == DataBindingType.Constant && string.IsNullOrEmpty(Data.Constant))
				Data.Constant = Target.text;
			base.Awake();
		}

		private void killSequence()
		{
			if (sequence != null)
			{
				sequence.Kill();
				sequence = null;
			}
		}

		private void nextStringSequenceStep()
		{
			// Each piece takes two steps. Odd steps show piece f at half alpha (#80), and even
			// steps show pieces before f with the rest hidden (#00). For pieces A, B, C: step 0
			// hides all, step 1 shows A at half alpha, step 2 shows A, and step 3 shows A plus B
			// at half alpha.
			int f = currentSequenceStep / 2;
			
			if ((currentSequenceStep % 2) == 1)
			{
				Target.text = string.Join(string.Empty, characterArray, 0, f) + "<alpha=#80>" + characterArray[f] + "<alpha=#00>" + string.Join(string.Empty, characterArray, f+1, characterArray.Length-f-1);
			}
			else
			{
				Target.text = string.Join(string.Empty, characterArray, 0, f) + "<alpha=#00>" + string.Join(string.Empty, characterArray, f, characterArray.Length-f);
			}
			currentSequenceStep++;
		}
		
		protected override void OnValueChanged(string newString)
		{
			currentValue = newString;
			string targetText = string.Empty;
			if (IsLocaKey)
			{
				if (!string.IsNullOrEmpty(newString))
					targetText = LeanLocalization.GetTranslationText(newString, true) ?? newString;
			}
			else
				targetText = newString;

			
			
			if (SecondsPerCharacter <= 0)
				Target.text = targetText;
			else
			{
				// stop old sequence
				killSequence();
				// With an empty result nothing is written, so the previous text remains.
				if (!string.IsNullOrEmpty(targetText))
				{
					sequence = DOTween.Sequence();

					Target.text = string.Empty;

					character.Clear();

					int c = 0;
					float waitTime = SecondsPerCharacter * 0.5f;
					while (c < targetText.Length)
					{
						char ch = targetText[c];
						int l = 1;
						bool hasOpenTag = (ch == '<');
						
						// A whitespace piece also takes the character after it, and a piece
						// starting with '<' extends through the next '>' so a tag like <b> is one
						// piece. For "Hi yo" the pieces are "H", "i", " y", "o".
						while (c + l < targetText.Length && (char.IsWhiteSpace(ch) || hasOpenTag && ch != '>'))
						{
							ch = targetText[c + l];
							l++;
						}
						string letter = targetText.Substring(c, l);
						character.Add(letter);
						// Piece k schedules its steps at 2k−1 and 2k half-intervals. With
						// SecondsPerCharacter 0.2, waitTime is 0.1, so piece 1 fires at 0.1 and
						// 0.2 s and piece 2 at 0.3 and 0.4 s.
						sequence.InsertCallback((character.Count * 2 - 1)*waitTime,
							nextStringSequenceStep);
						sequence.InsertCallback((character.Count * 2)*waitTime,
							nextStringSequenceStep);
						c += l;
					}
					
					// The callbacks read the counter and piece array when they fire, which is
					// after both are set here.
					currentSequenceStep = 0;
					
					characterArray = character.ToArray();
					
					//make sure the last bit shows even if something went wrong
					sequence.InsertCallback(characterArray.Length * 2 * waitTime, () =>
					{
						Target.text = targetText;
						killSequence();
					});
				}
			}
		}

		/// <summary>
		/// Copies font and sizing styles from another text, leaving its content untouched.
		/// </summary>
		public void SetFromTemplate(TextMeshProUGUI other)
		{
			Target.font = other.font;
			Target.color = other.color;
			Target.material = other.material;
			Target.fontSize = other.fontSize;
			Target.fontMaterial = other.fontMaterial;
			Target.fontSizeMax = other.fontSizeMax;
			Target.fontSizeMin = other.fontSizeMin;
			Target.fontStyle = other.fontStyle;
			Target.autoSizeTextContainer = other.autoSizeTextContainer;
			Target.lineSpacing = other.lineSpacing;
			Target.lineSpacingAdjustment = other.lineSpacingAdjustment;
		}
		
		private void copyPropertiesFromTemplate()
		{
			if (TextType == TextTemplates.TextTypes.None)
				return;

			// A target that is itself a template is never restyled from one.
			var template = TextTemplates.IsTemplate(Target) ? null : TextTemplates.GetTemplateByType(this.TextType);
			if (template != null)
				SetFromTemplate(template);
		}

		public void Update()
		{
			// Re-translates the last bound value when the language changes; a running reveal
			// restarts from the beginning.
			if (currentLanguage.Equals(LeanLocalization.GetInstance().CurrentLanguage) == false)
			{
				currentLanguage = LeanLocalization.GetInstance().CurrentLanguage;
				OnValueChanged(currentValue);
			}
		}

		public void ForceUpdate()
		{
			Data.Init(gameObject);
		}
	}
}
