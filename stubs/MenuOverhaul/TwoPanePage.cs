// Stand-in for the MenuOverhaul mod: its two-pane menu page (categories | items, with a preview).
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using InControl;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace MenuOverhaul
{
    // A page with the categories on one side and the items of the highlighted category on the
    // other. Subclasses supply the lists and what the buttons do; the page draws text rows, moves
    // the cursor and reads the menu's pad (or the keyboard).
    public abstract class TwoPanePage : MonoBehaviour
    {
        // Marks in the row texts: the cursor row starts with "> "; on the item side the open
        // category starts with "* "; on/off items show "[x] " / "[ ] ".
        public const string CursorMark = "> ";
        public const string OpenMark = "* ";
        public const string OnMark = "[x] ";
        public const string OffMark = "[ ] ";
        private const string NoMark = "  ";
        private const float RowHeight = 28f;

        protected PauseManager pause;

        private RectTransform host;
        private Button plate;
        private bool plateHidden;
        private bool wantsPreview;
        private TextMeshProUGUI previewText;
        private Transform modelHolder;
        private GameObject model;

        private bool built;
        private bool dirty;
        private bool inList;
        private int cat;
        private int item;
        private int openedFrame = -1;

        private Transform categoryColumn;
        private Transform itemColumn;
        private Transform rightColumn;
        private Transform valueColumn;
        private TextMeshProUGUI titleText;
        private TextMeshProUGUI lineText;
        private TextMeshProUGUI hintsText;
        private readonly List<TextMeshProUGUI> categoryRows = new List<TextMeshProUGUI>();
        private readonly List<TextMeshProUGUI> itemRows = new List<TextMeshProUGUI>();
        private readonly List<TextMeshProUGUI> rightRows = new List<TextMeshProUGUI>();
        private readonly List<TextMeshProUGUI> valueRows = new List<TextMeshProUGUI>();

        // ---- what a page supplies -------------------------------------------

        // Whether the menu this page sits in is showing (input is read only then).
        protected virtual bool IsOpen => host != null && host.gameObject.activeInHierarchy;

        // Rebuilds the page's lists (before the first draw and after MarkDirty).
        protected abstract void Refresh();

        protected abstract int CategoryCount { get; }
        protected abstract string CategoryName(int c);
        protected abstract bool CategoryOn(int c);
        protected abstract int ItemCount(int c);
        protected abstract bool ItemOn(int c, int i);
        protected abstract string ItemName(int c, int i);
        protected virtual string ItemRight(int c, int i) => "";

        protected abstract void ToggleCategory(int c);
        protected abstract void ToggleItem(int c, int i);
        protected abstract void SetItems(int c, bool on);

        // An optional number per item, stepped with left/right in the item list.
        protected virtual bool HasValueColumn => false;
        protected virtual string ItemValue(int c, int i) => "";
        protected virtual Color ItemValueColor(int c, int i, bool live) => live ? Color.white : Dim;
        protected virtual void StepItemValue(int c, int i, int dir) { }
        protected virtual void ResetItemValue(int c, int i) { }

        // The title and the line under it for a category (item -1) or one of its items.
        protected abstract void Describe(int c, int item, out string title, out string line);

        protected virtual string Hints(bool inList)
        {
            return inList
                ? "A ON/OFF     X ALL ON/OFF     LB/RB CATEGORY     B BACK"
                : "A CATEGORY ON/OFF     X ALL ON/OFF     > ITEMS     LB/RB CATEGORY     B CLOSE";
        }

        // Called once a frame while open, with the menu's pad (null: the keyboard).
        protected virtual void ExtraInput(InputDevice pad) { }

        // Called after each draw for the highlighted row (item -1 on the category side).
        protected virtual void DrawExtra(int c, int item) { }

        // ---- helpers for pages ----------------------------------------------

        protected static Color Dim => new Color(0.5f, 0.5f, 0.5f, 1f);

        protected TextMeshProUGUI PreviewText
        {
            get
            {
                if (previewText == null && host != null) MakePreview();
                return previewText;
            }
        }

        // 0.125 -> "12.5%", 0.5 -> "50%".
        protected static string Percent(float share)
        {
            return (share * 100f).ToString("0.#", CultureInfo.InvariantCulture) + "%";
        }

        // The non-empty parts joined with "  -  ".
        protected static string Join(params string[] parts)
        {
            var kept = new List<string>();
            if (parts != null)
                foreach (var p in parts)
                    if (!string.IsNullOrEmpty(p)) kept.Add(p);
            return string.Join("  -  ", kept.ToArray());
        }

        // The stats, a blank line, then why.
        protected static string PreviewBlock(string stats, string why)
        {
            if (string.IsNullOrEmpty(stats)) return why ?? "";
            if (string.IsNullOrEmpty(why)) return stats;
            return stats + "\n\n" + why;
        }

        // ---- set-up ----------------------------------------------------------

        // Asks for the preview: a text and a holder for a copy of the highlighted model.
        public void UsePreview()
        {
            wantsPreview = true;
            if (built) MakePreview();
        }

        // Keeps the host rect, the game's button plate (hidden while the page is there) and the
        // pause manager.
        public void Init(RectTransform host, Button plate, PauseManager pause)
        {
            this.host = host;
            this.plate = plate;
            this.pause = pause;
            if (plate != null && plate.gameObject.activeSelf)
            {
                plate.gameObject.SetActive(false);
                plateHidden = true;
            }
        }

        // Undoes what Init changed on the game's menu.
        public void RestoreBack()
        {
            if (plateHidden && plate != null) plate.gameObject.SetActive(true);
            plateHidden = false;
        }

        // Makes the rows (after Refresh) and draws them.
        public void Build()
        {
            if (host == null) host = transform as RectTransform;
            Refresh();
            dirty = false;
            if (!built)
            {
                // In reading order: title, line, the columns, hints, then the preview.
                titleText = Text(host, "Title", new Vector3(-320f, 80f, 0f));
                lineText = Text(host, "Line", new Vector3(-320f, 50f, 0f));
                categoryColumn = Group("Categories", new Vector3(-320f, 0f, 0f));
                itemColumn = Group("Items", new Vector3(-80f, 0f, 0f));
                rightColumn = Group("ItemRight", new Vector3(160f, 0f, 0f));
                valueColumn = Group("ItemValue", new Vector3(240f, 0f, 0f));
                hintsText = Text(host, "Hints", new Vector3(-320f, -400f, 0f));
                if (wantsPreview) MakePreview();
                built = true;
            }
            Redraw();
        }

        // The next frame refreshes the lists and redraws.
        public void MarkDirty()
        {
            dirty = true;
        }

        // The menu opened: the cursor goes to the first category.
        public void Opened()
        {
            inList = false;
            cat = 0;
            item = 0;
            openedFrame = Time.frameCount;
            Redraw();
        }

        // Back from an item list to the categories (true), or false on the category side.
        public bool BackToCategories()
        {
            if (!inList) return false;
            inList = false;
            Redraw();
            return true;
        }

        // Keeps one copy of the given object under the model holder (none for null).
        protected void ShowModel(GameObject source)
        {
            if (modelHolder == null && host != null) MakePreview();
            if (model != null) Object.DestroyImmediate(model);
            model = null;
            if (source == null || modelHolder == null) return;

            // The copy is made under the inactive holder and its behaviours and colliders are
            // switched off, so the preview does not act in the game.
            var holder = modelHolder.gameObject;
            bool holderOn = holder.activeSelf;
            holder.SetActive(false);
            model = Object.Instantiate(source, modelHolder, false);
            foreach (var b in model.GetComponentsInChildren<MonoBehaviour>(true)) b.enabled = false;
            foreach (var c in model.GetComponentsInChildren<Collider>(true)) c.enabled = false;
            model.SetActive(true);
            holder.SetActive(holderOn);
        }

        // ---- host's part: what the page shows --------------------------------

        public bool InList => inList;
        public int CursorCategory => cat;

        // The page's texts as lines: title, line, the category rows, the item rows (with their
        // right and value texts), the preview, the hints.
        public string ScreenText()
        {
            var sb = new StringBuilder();
            Add(sb, titleText);
            Add(sb, lineText);
            foreach (var r in categoryRows) if (r != null && r.gameObject.activeSelf) Add(sb, r);
            sb.Append("--\n");
            for (int i = 0; i < itemRows.Count; i++)
            {
                if (itemRows[i] == null || !itemRows[i].gameObject.activeSelf) continue;
                string row = itemRows[i].text;
                if (i < rightRows.Count && rightRows[i].gameObject.activeSelf && !string.IsNullOrEmpty(rightRows[i].text))
                    row += "  " + rightRows[i].text;
                if (i < valueRows.Count && valueRows[i].gameObject.activeSelf && !string.IsNullOrEmpty(valueRows[i].text))
                    row += "  " + valueRows[i].text;
                sb.Append(row).Append('\n');
            }
            sb.Append("--\n");
            if (previewText != null && !string.IsNullOrEmpty(previewText.text)) Add(sb, previewText);
            Add(sb, hintsText);
            return sb.ToString();
        }

        private static void Add(StringBuilder sb, TextMeshProUGUI t)
        {
            if (t != null) sb.Append(t.text).Append('\n');
        }

        // ---- each frame --------------------------------------------------------

        private void Update()
        {
            if (!built) return;
            if (dirty) Redraw();
            if (!IsOpen) return;
            // The press that opened the menu is not read again by the page.
            if (Time.frameCount == openedFrame) return;

            var pad = InputManager.ActiveDevice;
            Navigate(pad);
            ExtraInput(pad);
            if (IsOpen) Redraw();
        }

        private void Navigate(InputDevice pad)
        {
            bool up, down, left, right, a, x, y, lb, rb;
            if (pad != null)
            {
                up = pad.DPadUp.WasPressed;
                down = pad.DPadDown.WasPressed;
                left = pad.DPadLeft.WasPressed;
                right = pad.DPadRight.WasPressed;
                a = pad.Action1.WasPressed;
                x = pad.Action3.WasPressed;
                y = pad.Action4.WasPressed;
                lb = pad.LeftBumper.WasPressed;
                rb = pad.RightBumper.WasPressed;
            }
            else
            {
                up = Input.GetKeyDown(KeyCode.UpArrow);
                down = Input.GetKeyDown(KeyCode.DownArrow);
                left = Input.GetKeyDown(KeyCode.LeftArrow);
                right = Input.GetKeyDown(KeyCode.RightArrow);
                a = Input.GetKeyDown(KeyCode.Return);
                x = Input.GetKeyDown(KeyCode.X);
                y = Input.GetKeyDown(KeyCode.Y);
                lb = Input.GetKeyDown(KeyCode.Q);
                rb = Input.GetKeyDown(KeyCode.E);
            }
            if (!(up || down || left || right || a || x || y || lb || rb)) return;

            int n = CategoryCount;
            if (n <= 0) return;
            Clamp();

            // LB/RB: previous/next category (wrapping), on either side.
            if (lb || rb)
            {
                cat = ((cat + (rb ? 1 : 0) - (lb ? 1 : 0)) % n + n) % n;
                item = 0;
                if (inList && ItemCount(cat) == 0) inList = false;
            }

            // Up/down move the cursor (stopping at the ends).
            int step = (down ? 1 : 0) - (up ? 1 : 0);
            if (step != 0)
            {
                if (inList) item = Mathf.Clamp(item + step, 0, Mathf.Max(0, ItemCount(cat) - 1));
                else cat = Mathf.Clamp(cat + step, 0, n - 1);
            }

            if (!inList)
            {
                if (a) ToggleCategory(cat);
                if (x) SetItems(cat, !AllOn(cat));
                if (y) for (int i = 0; i < ItemCount(cat); i++) ResetItemValue(cat, i);
                if (right && ItemCount(cat) > 0)
                {
                    inList = true;
                    item = 0;
                }
            }
            else
            {
                if (a) ToggleItem(cat, item);
                if (x) SetItems(cat, !AllOn(cat));
                if (y) ResetItemValue(cat, item);
                if (HasValueColumn)
                {
                    if (left) StepItemValue(cat, item, -1);
                    if (right) StepItemValue(cat, item, 1);
                }
                else if (left) inList = false;
            }
            Redraw();
        }

        private bool AllOn(int c)
        {
            int m = ItemCount(c);
            for (int i = 0; i < m; i++)
                if (!ItemOn(c, i)) return false;
            return true;
        }

        private void Clamp()
        {
            int n = CategoryCount;
            if (n <= 0)
            {
                cat = 0;
                item = 0;
                inList = false;
                return;
            }
            cat = Mathf.Clamp(cat, 0, n - 1);
            int m = ItemCount(cat);
            if (m == 0) inList = false;
            item = m == 0 ? 0 : Mathf.Clamp(item, 0, m - 1);
        }

        // ---- drawing -------------------------------------------------------------

        // Writes every row from the page's lists (refreshing them first when marked dirty), then
        // calls DrawExtra for the highlighted row.
        protected void Redraw()
        {
            if (!built) return;
            if (dirty)
            {
                dirty = false;
                Refresh();
            }
            Clamp();

            int n = CategoryCount;
            Rows(categoryRows, categoryColumn, "Category", n);
            for (int c = 0; c < n; c++)
            {
                bool on = CategoryOn(c);
                string mark = c != cat ? NoMark : inList ? OpenMark : CursorMark;
                categoryRows[c].text = mark + (on ? OnMark : OffMark) + CategoryName(c);
                categoryRows[c].color = on ? Color.white : Dim;
            }

            int m = n > 0 ? ItemCount(cat) : 0;
            bool catOn = n > 0 && CategoryOn(cat);
            bool values = HasValueColumn;
            Rows(itemRows, itemColumn, "Item", m);
            Rows(rightRows, rightColumn, "Right", m);
            Rows(valueRows, valueColumn, "Value", values ? m : 0);
            for (int i = 0; i < m; i++)
            {
                bool on = ItemOn(cat, i);
                string mark = inList && i == item ? CursorMark : NoMark;
                itemRows[i].text = mark + (on ? OnMark : OffMark) + ItemName(cat, i);
                itemRows[i].color = on && catOn ? Color.white : Dim;
                rightRows[i].text = ItemRight(cat, i) ?? "";
                if (values)
                {
                    valueRows[i].text = ItemValue(cat, i) ?? "";
                    valueRows[i].color = ItemValueColor(cat, i, on && catOn);
                }
            }

            string title = "", line = "";
            if (n > 0) Describe(cat, inList ? item : -1, out title, out line);
            titleText.text = title ?? "";
            lineText.text = line ?? "";
            hintsText.text = Hints(inList) ?? "";

            if (n > 0) DrawExtra(cat, inList ? item : -1);
            else
            {
                ShowModel(null);
                if (previewText != null) previewText.text = "";
            }
        }

        private void Rows(List<TextMeshProUGUI> rows, Transform column, string name, int count)
        {
            while (rows.Count < count)
                rows.Add(Text(column, name + " " + rows.Count, new Vector3(0f, -RowHeight * rows.Count, 0f)));
            for (int i = 0; i < rows.Count; i++)
            {
                bool show = i < count;
                if (rows[i].gameObject.activeSelf != show) rows[i].gameObject.SetActive(show);
                if (!show) rows[i].text = "";
            }
        }

        private void MakePreview()
        {
            if (previewText == null)
                previewText = Text(host, "Preview", new Vector3(400f, 0f, 0f));
            if (modelHolder == null)
                modelHolder = Group("Model", new Vector3(400f, 200f, 0f));
        }

        private Transform Group(string name, Vector3 at)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.layer = host.gameObject.layer;
            go.transform.SetParent(host, false);
            go.transform.localPosition = at;
            return go.transform;
        }

        private TextMeshProUGUI Text(Transform parent, string name, Vector3 at)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.layer = host.gameObject.layer;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = at;
            var t = go.AddComponent<TextMeshProUGUI>();
            t.text = "";
            return t;
        }
    }
}
