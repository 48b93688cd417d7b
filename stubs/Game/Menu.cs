// Stand-in for the game (Stick Fight): the pause menu and its weapon menu - the rows of weapon
// toggles, the lists the game keeps from them, and the spawn bag drawn from.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using InControl;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// A weapon the weapon menu offers.
public class SelectableWeapon
{
    public int Index;

    public SelectableWeapon(int index, string name, GameObject weaponObject)
    {
        Index = index;
    }
}

// Marks a row (category) of the weapon menu; its toggles sit under its "Grid" child.
public class WeaponCategoryTAG : MonoBehaviour { }

// A two-state animation the menus use; state1 is the closed state of the weapon menu.
public class CodeStateAnimation : MonoBehaviour
{
    public bool state1 = true;
}

// The game's weapon menu: its lists, built from the rows' toggles, and the spawn bag.
public class WeaponSelectionHandler : MonoBehaviour
{
    public class SingleWeaponUI
    {
        public string Category;
        public byte WeaponIndex;
        public byte Rarity;
        public bool IsLocallyActive = true;

        public SingleWeaponUI(string name, string category, byte weaponIndex, byte rarity)
        {
            Category = category;
            WeaponIndex = weaponIndex;
            Rarity = rarity;
        }
    }

    public class WeaponCategoryUI
    {
        public string Category;
        public bool IsActive = true;

        public WeaponCategoryUI(string category, byte order)
        {
            Category = category;
        }
    }

    // The saved menu (PlayerPrefs "SavedWeapons"): one entry per weapon, then one per row.
    [Serializable]
    private class Saved
    {
        public bool[] Actives;
    }

    public static List<SelectableWeapon> SelectableWeapons { get; private set; }

    private List<byte> m_WeaponRaritiesArray = new List<byte>();
    private GameObject[] m_WeaponObjects;
    private GameObject m_PlayerObject;
    private List<SingleWeaponUI> m_Weapons = new List<SingleWeaponUI>();
    private List<WeaponCategoryUI> m_Categories = new List<WeaponCategoryUI>();
    private int m_NumberOfWeapons;
    private int m_NumberOfCategories;

    // The game's own set-up: the lists from the rows' toggles (a label names its weapon among the
    // player's weapons), the saved choices, then the bag.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        LevelEditor.ResourcesManager resources = LevelEditor.ResourcesManager.Instance;
        m_PlayerObject = resources != null ? resources.CharacterObject : null;
        Transform holder = m_PlayerObject != null ? m_PlayerObject.transform.Find("Weapons") : null;
        int count = holder != null ? holder.childCount : 0;
        m_WeaponObjects = new GameObject[count];
        for (int i = 0; i < count; i++)
        {
            Weapon w = holder.GetChild(i).GetComponent<Weapon>();
            m_WeaponObjects[i] = w != null ? w.weaponDrop : null;
        }

        m_Weapons = new List<SingleWeaponUI>();
        m_Categories = new List<WeaponCategoryUI>();
        List<SelectableWeapon> selectable = new List<SelectableWeapon>();
        WeaponCategoryTAG[] rows = GetComponentsInChildren<WeaponCategoryTAG>(true);
        for (int r = 0; r < rows.Length; r++)
        {
            WeaponCategoryUI row = new WeaponCategoryUI(rows[r].name, (byte)r);
            Toggle rowToggle = rows[r].GetComponent<Toggle>();
            if (rowToggle != null) row.IsActive = rowToggle.isOn;
            m_Categories.Add(row);
            Transform grid = rows[r].transform.Find("Grid");
            if (grid == null || holder == null) continue;
            foreach (Toggle toggle in grid.GetComponentsInChildren<Toggle>(true))
            {
                TextMeshProUGUI label = toggle.GetComponentInChildren<TextMeshProUGUI>(true);
                if (label == null) continue;
                int index = IndexOf(holder, label.text);
                if (index < 0 || index > 255) continue;
                Weapon w = holder.GetChild(index).GetComponent<Weapon>();
                SingleWeaponUI ui = new SingleWeaponUI(label.text, rows[r].name, (byte)index, w != null ? w.Rarity : (byte)0);
                ui.IsLocallyActive = toggle.isOn;
                m_Weapons.Add(ui);
                selectable.Add(new SelectableWeapon(index, label.text, m_WeaponObjects[index]));
            }
        }
        m_NumberOfWeapons = count;
        m_NumberOfCategories = m_Categories.Count;
        SelectableWeapons = selectable;
        ApplySaved();
        GenerateWeaponRarityArray();
    }

    // The child whose name, after its "<index> ", matches the label (spaces and case aside).
    private static int IndexOf(Transform holder, string label)
    {
        string wanted = Squash(label);
        for (int c = 0; c < holder.childCount; c++)
        {
            string name = holder.GetChild(c).name;
            int space = name.IndexOf(' ');
            if (space > 0 && Squash(name.Substring(space)) == wanted) return c;
        }
        return -1;
    }

    private static string Squash(string s)
    {
        return s == null ? "" : s.Replace(" ", "").ToLowerInvariant();
    }

    private void ApplySaved()
    {
        string json = PlayerPrefs.GetString("SavedWeapons", "");
        if (string.IsNullOrEmpty(json)) return;
        Saved saved;
        try
        {
            saved = JsonUtility.FromJson<Saved>(json);
        }
        catch (Exception)
        {
            return;
        }
        if (saved == null || saved.Actives == null) return;
        foreach (SingleWeaponUI w in m_Weapons)
            if (w.WeaponIndex < saved.Actives.Length) w.IsLocallyActive = saved.Actives[w.WeaponIndex];
        for (int r = 0; r < m_Categories.Count; r++)
            if (m_NumberOfWeapons + r < saved.Actives.Length) m_Categories[r].IsActive = saved.Actives[m_NumberOfWeapons + r];
    }

    private bool RowActive(string category)
    {
        foreach (WeaponCategoryUI c in m_Categories)
            if (c.Category == category) return c.IsActive;
        return true;
    }

    // The bag: each switched-on weapon (in a switched-on row) once per its rarity.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GenerateWeaponRarityArray()
    {
        if (m_WeaponRaritiesArray == null) m_WeaponRaritiesArray = new List<byte>();
        m_WeaponRaritiesArray.Clear();
        if (m_Weapons == null) return;
        foreach (SingleWeaponUI w in m_Weapons)
        {
            if (!w.IsLocallyActive || !RowActive(w.Category)) continue;
            for (int i = 0; i < w.Rarity; i++) m_WeaponRaritiesArray.Add(w.WeaponIndex);
        }
    }

    // One random entry of the bag; -1 when it is empty.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetRandomWeaponIndex()
    {
        if (m_WeaponRaritiesArray == null || m_WeaponRaritiesArray.Count == 0) return -1;
        return m_WeaponRaritiesArray[UnityEngine.Random.Range(0, m_WeaponRaritiesArray.Count)];
    }
}

// The pause menu. While the weapon menu is open, B (the active pad's Action2) or Escape closes it.
public class PauseManager : MonoBehaviour
{
    public static bool isPaused;

    private CodeStateAnimation weaponAnim;

    // Host's part: the weapon menu's animation.
    internal void SetWeaponAnim(CodeStateAnimation anim)
    {
        weaponAnim = anim;
    }

    private bool WeaponMenuOpen
    {
        get { return weaponAnim != null && !weaponAnim.state1; }
    }

    private void Update()
    {
        if (!WeaponMenuOpen) return;
        InputDevice pad = InputManager.ActiveDevice;
        if ((pad != null && pad.Action2.WasPressed) || Input.GetKeyDown(KeyCode.Escape)) CloseWeaponSelect();
    }

    // Pauses and opens the weapon menu.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OpenWeaponSelect()
    {
        isPaused = true;
        if (weaponAnim != null) weaponAnim.state1 = false;
    }

    // Closes the weapon menu (the game stays paused).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CloseWeaponSelect()
    {
        if (weaponAnim != null) weaponAnim.state1 = true;
    }

    // Unpauses and closes the menus.
    public void Resume()
    {
        isPaused = false;
        if (weaponAnim != null) weaponAnim.state1 = true;
    }
}
