/*
 * Bottom-of-HUD info dock that shows message lines, a chat input and a scoreboard. Create builds
 * the panel hierarchy and attaches the component; Start then adds layouts, the chat label and
 * field, and hides the scoreboard. AddEntry posts lines through the dock registered on MainUI,
 * which raises it; Update slides the dock by its stage, and once it is fully lowered every line is
 * destroyed. While networked, Update also shows the chat panel, places it and the scoreboard above
 * the dock, and rebuilds the score rows on each frame the scoreboard is visible.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HDock : MonoBehaviour
{
	private enum Stage
	{
		Hidden,
		Up,
	}

	private Stage _stage;
	private Stage stage
	{
		get => _stage;
		// The timer is set only on a real change, so new lines arriving while already Up do not
		// extend the 4-second hold.
		set
		{
			if (value == _stage) return;
			switch (value)
			{
				case Stage.Up:
					upTimer = 4;
					break;
				case Stage.Hidden:
					upTimer = 0;
					break;
			}

			_stage = value;
		}
	}

	public float height;
	public Image main;
	public Image chatInput;
	public Image scoreBoard;
	public InputField chatInputField;
	private MainUI.ZFont font_green;
	private List<UnityEngine.UI.Text> _lineEntries;
	private bool keepUp;
	private float verticalPosition;
	private float upTimer = 0;

	public List<UnityEngine.UI.Text> lineEntries => _lineEntries = _lineEntries ?? new List<UnityEngine.UI.Text>();

	private List<RectTransform> playerScores = new List<RectTransform>();

	/// <summary>
	/// Returns null without a MainUI or HUD. The pivot is the bottom center and the panel starts
	/// one panel height below -uiHeight/2, so it begins out of view.
	/// </summary>
	public static HDock Create()
	{
		if (ui == null)
			return null;

		if (ui.HUD == null)
			return null;

		var mainpanel = MainUI.CreateImageRect(ui.HUD.rectTransform);
		mainpanel.color = Color.green * 0.25f + Color.black * 0.75f;
		mainpanel.color = new Color(mainpanel.color.r, mainpanel.color.g, mainpanel.color.b, 0.5f);
		float bottomHeight = 124;
		MainUI.SetRectSize(mainpanel.rectTransform, MainUI.uiWidth / 3f * 1.25f, bottomHeight);
		mainpanel.rectTransform.pivot = new Vector2(0.5f, 0);
		mainpanel.rectTransform.localPosition = new Vector3(0, -MainUI.uiHeight / 2f - bottomHeight, 0);
		mainpanel.raycastTarget = false;
		// Cloned before HDock is added, so the chat panel copy carries no HDock of its own.
		var chatSendPanel = GameObject.Instantiate(mainpanel.gameObject, mainpanel.rectTransform)
			.GetComponent<Image>();

		var dock = mainpanel.gameObject.AddComponent<HDock>();
		dock.height = bottomHeight;
		dock.main = mainpanel;
		dock.chatInput = chatSendPanel;
		// The scoreboard's first child later serves as the row template in UpdateScores.
		dock.scoreBoard = GameObject.Instantiate(ui.prefabs[17]).GetComponent<Image>();
		dock.scoreBoard.rectTransform.SetParent(mainpanel.rectTransform, false);

		return dock;
	}

	/// <summary>
	/// Relies on the fields filled in by Create, which runs before Unity calls Start.
	/// </summary>
	private void Start()
	{
		font_green = MainUI.ZFont.GetByName(ui.fonts, "wepstring_green");

		// Stacks line entries with 4 px padding; the chat panel opts out through ignoreLayout so
		// it can be placed by hand above the dock.
		var vlg = main.gameObject.AddComponent<VerticalLayoutGroup>();
		vlg.spacing = 2;
		vlg.childControlHeight = false;
		vlg.childForceExpandHeight = false;
		vlg.childControlWidth = true;
		vlg.padding.left = 4;
		vlg.padding.right = vlg.padding.left;
		vlg.padding.top = vlg.padding.left;

		verticalPosition = main.transform.localPosition.y;

		var le = chatInput.gameObject.AddComponent<LayoutElement>();
		le.ignoreLayout = true;

		MainUI.SetRectSize(chatInput.rectTransform, chatInput.rectTransform.rect.width, 24);

		var hlg = chatInput.gameObject.AddComponent<HorizontalLayoutGroup>();
		hlg.childForceExpandHeight = true;
		hlg.childForceExpandWidth = false;
		hlg.childControlHeight = true;
		hlg.childControlWidth = true;
		hlg.childAlignment = TextAnchor.MiddleLeft;
		hlg.padding.left = 4;
		hlg.padding.right = hlg.padding.left;

		var inputtext = MainUI.CreateTextRect(font_green, chatInput.rectTransform);
		inputtext.text = "Send to all:";
		MainUI.SetRectSize(inputtext.rectTransform, (1024f / 16f), 24);
		inputtext.alignment = TextAnchor.MiddleLeft;
		var le2 = inputtext.gameObject.AddComponent<LayoutElement>();
		le2.flexibleWidth = 0f;

		chatInputField = MainUI.CreateInputField(font_green, chatInput.rectTransform);
		MainUI.SetRectSize(chatInputField.transform as RectTransform, (1024f / 8f), 24);
		// Acts only with a network. Empty text is ignored; otherwise the line is echoed locally,
		// sent to all, and the field is cleared.
		chatInputField.onEndEdit.AddListener(delegate (string a)
		{
			if (Main.reader.network != null)
			{
				switch (chatInputField.text)
				{
					case "":
					case null:
						break;
					default:
						AddEntry(reader.quickSettings.playerName + " to all > " + chatInputField.text);
						reader.netBenchWrapper.SendChatAll(chatInputField.text);
						chatInputField.text = "";
						break;
				}
			}
		});
		chatInputField.characterLimit = 256;
		var le3 = chatInputField.gameObject.AddComponent<LayoutElement>();
		le3.flexibleWidth = 1f;

		chatInputField.textComponent.raycastTarget = false;

		// relocate the chat input panel
		chatInput.rectTransform.localPosition = chatInput.rectTransform.TransformVector(new Vector3(0, height / 2f + 8, 0));
		UpdateScores();
		scoreBoard.gameObject.SetActive(false);
	}

	private void Update()
	{
		if (!MainUI.interfaceBusy)
        {
			if (Main.reader.inputs.actions["Info dock"].WasPressedThisFrame())
            {
				keepUp = !keepUp;
            }

			if (Main.reader.inputs.actions["Scoreboard"].WasPressedThisFrame())
			{
				reader.showScoreBoard = !reader.showScoreBoard;
			}
		}

		{
			float w = MainUI.uiWidth / 3f * 1.25f;

			if (reader.networked)
			{
				// Activation takes a frame of its own; focusing and placement start on the next
				// frame.
				if (!chatInput.gameObject.activeInHierarchy)
				{
					chatInput.gameObject.SetActive(true);
				}
				else
				{
					if (!chatInputField.isFocused)
					{
						if (Main.reader.inputs.actions["Chat all"].WasPressedThisFrame())
						{
							chatInputField.text = "";
							EventSystem.current.SetSelectedGameObject(chatInputField.gameObject);
							chatInputField.ActivateInputField();
						}
					}

					// Re-placed every frame at half the dock's height plus 28, so it follows
					// changes to the panel size.
					chatInput.rectTransform.localPosition = chatInput.rectTransform.TransformVector(new Vector3(0, main.rectTransform.rect.height / 2f + 24 + 4, 0));
				}

				if (reader.showScoreBoard)
				{
					scoreBoard.gameObject.SetActive(true);

					scoreBoard.rectTransform.localPosition = scoreBoard.rectTransform.TransformVector(new Vector3(0, main.rectTransform.rect.height / 2f + 48 + 4, 0));
					scoreBoard.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, w);

					UpdateScores();
				}
				else
				{
					scoreBoard.gameObject.SetActive(false);
				}
			}
			else
			{
				if (chatInput.gameObject.activeInHierarchy)
				{
					chatInput.gameObject.SetActive(false);
				}
			}
		}

		switch (stage)
		{
			case Stage.Hidden:
				if (!keepUp)
				{
					// Lowering runs at half the height per second, so a 124 px dock takes 2 s;
					// raising runs at twice the height per second, 0.5 s.
					float bottomPosition = -(MainUI.uiHeight / 2f) - height;
					bool wasAtBottom = bottomPosition == verticalPosition;
					verticalPosition = Mathf.MoveTowards(verticalPosition, bottomPosition, Time.deltaTime * height * 0.5f);

					// MoveTowards returns the target exactly once it is within reach, so this
					// fires only on the frame of arrival and clears the lines once.
					if (!wasAtBottom && bottomPosition == verticalPosition)
					{
						foreach (var e in lineEntries)
						{
							if (e != null)
							{
								Destroy(e.gameObject);
							}
						}
						lineEntries.Clear();
					}
				}
				else
				{
					stage = Stage.Up;
				}
				break;
			case Stage.Up:
				verticalPosition = Mathf.MoveTowards(verticalPosition, -(MainUI.uiHeight / 2f), Time.deltaTime * height * 2.0f);

				upTimer = Mathf.MoveTowards(upTimer, 0, Time.deltaTime);

				// With keepUp on, the dock stays Up with the timer at 0 and drops on the first
				// frame keepUp is off.
				if (upTimer <= 0)
				{
					if (!keepUp)
					{
						stage = Stage.Hidden;
					}
				}
				break;
		}

		main.transform.localPosition = new Vector3(0, verticalPosition, 0);
	}

	/// <summary>
	/// Does nothing in minimal mode or offline. Rows are clones of the scoreboard's first child,
	/// which stays as the template; their columns are name, customInt5 and customInt6. Only clients
	/// on this client's shard channel, plus this client, are listed. playerScores is filled grouped
	/// by ascending shard channel and holds the rows to destroy on the next rebuild.
	/// </summary>
	internal void UpdateScores()
	{
		if (!Main.minimal)
		{
			if (reader.networked)
			{
				foreach (var c in playerScores)
				{
					Destroy(c.gameObject);
				}
				playerScores.Clear();

				var shardSort = new SortedList<int, List<RectTransform>>();

				foreach (var ccPair in reader.network.clients)
				{
					var cc = ccPair.Value;

					if (cc.shardChannel == reader.network.myShardChannel || ccPair.Key == reader.network.myClientID)
					{
						var g5 = GameObject.Instantiate(scoreBoard.rectTransform.GetChild(0).gameObject);
						g5.transform.SetParent(scoreBoard.transform, false);

						// The local row uses the quick-settings player name rather than the
						// network client name.
						if (ccPair.Key == reader.network.myClientID)
						{
							g5.transform.GetChild(0).GetComponent<Text>().text = reader.quickSettings.playerName;
						}
						else
						{
							g5.transform.GetChild(0).GetComponent<Text>().text = cc.clientName;
						}

						{
						g5.transform.GetChild(1).GetComponent<Text>().text = cc.customInt5.ToString();
						}
						{
						g5.transform.GetChild(2).GetComponent<Text>().text = cc.customInt6.ToString();
						}

						List<RectTransform> scoresByShard = null;
						if (!shardSort.TryGetValue(cc.shardChannel, out scoresByShard))
						{
							scoresByShard = new List<RectTransform>();
							shardSort.Add(cc.shardChannel, scoresByShard);
						}

						scoresByShard.Add(g5.transform as RectTransform);
					}
				}

				foreach (var scoresByShardPair in shardSort)
				{
					foreach (var rt in scoresByShardPair.Value)
					{
						playerScores.Add(rt);
					}
				}
			}
		}
	}

	/// <summary>
	/// The line goes into this dock's main panel but uses the font of the dock registered on
	/// MainUI. An infinite lifetime keeps it until the dock fully lowers or the cap removes it.
	/// </summary>
	public Text LineEntry(string t, float lifetime)
	{
		if (ui != null)
		{
			var obj = MainUI.CreateTextRect(ui.HUDdock.font_green, main.rectTransform);
			if (lifetime < float.PositiveInfinity)
			{
				Destroy(obj.gameObject, lifetime);
			}

			obj.text = t;
			// Lines destroyed by their lifetime compare equal to null and are dropped first. If
			// more than 8 remain, the oldest is removed before adding, so at most 9 stay: with 9
			// present, one goes and the new line makes 9 again.
			lineEntries.RemoveAll(e => e == null);
			if (lineEntries.Count > 8)
			{
				Destroy(lineEntries[0].gameObject);
				lineEntries.RemoveAt(0);
			}
			lineEntries.Add(obj);
			stage = Stage.Up;

			// First sibling puts the newest line at the top of the vertical layout.
			obj.rectTransform.SetAsFirstSibling();

			return obj;
		}

		return null;
	}

	public IEnumerator LineEntryLater(string t, float delay, float lifetime)
	{
		yield return new WaitForSeconds(delay);
		LineEntry(t, lifetime);
		yield return null;
	}

	/// <summary>
	/// With no delay the new Text is returned; with a delay, a coroutine on the dock posts it later
	/// and null is returned. It is also null when no MainUI or dock exists.
	/// </summary>
	public static Text AddEntry(string t, float delay = 0, float lifetime = float.PositiveInfinity)
	{
		if (ui != null)
		{
			if (ui.HUDdock != null)
			{
				if (delay <= 0)
				{
					return ui.HUDdock.LineEntry(t, lifetime);
				}
				else
				{
					ui.HUDdock.StartCoroutine(ui.HUDdock.LineEntryLater(t, delay, lifetime));
					return null;
				}
			}

			return null;
		}

		return null;
	}

	// accessors

	public static Main reader => Main.reader;

	public static MainUI ui => MainUI.mainUI;
}
