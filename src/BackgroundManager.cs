/*
 * Loads the images in a "Backgrounds" folder next to the application's data folder and turns each
 * one into a button in the selection panel. Clicking a button puts its texture on the target
 * RawImage. Each refresh destroys the old buttons together with their sprites and textures, except
 * the texture currently on display. That texture is kept until a different background is chosen.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;

/// <summary>
/// 背景画像管理
/// </summary>
public class BackgroundManager : MonoBehaviour
{
    [Header("Target References")]
    public RawImage targetRawImage;
    public GameObject selectionPanel;
    public Transform contentArea;

    [Header("Prefab Settings")]
    public GameObject buttonPrefab; 

    private string _folderPath;
    /// <summary>
    /// Owned here after a refresh, since no button refers to it any longer; SetBackground destroys
    /// it once it is replaced.
    /// </summary>
    private Texture2D _keptTexture; // ボタン更新時に残した、表示中の背景

    void Start()
    {
        if (selectionPanel != null) selectionPanel.SetActive(false);
        InitializeExternalFolder();
    }

    private void InitializeExternalFolder()
    {
        // Uses the parent of the data folder, so the image folder sits beside the game data rather
        // than inside it.
        string parent = Directory.GetParent(Application.dataPath).FullName;
        _folderPath = Path.Combine(parent, "Backgrounds");
        
        if (!Directory.Exists(_folderPath))
        {
            Directory.CreateDirectory(_folderPath);
            Debug.Log($"フォルダを準備しました: {_folderPath}");
        }
        RefreshImageButtons();
    }

    public void TogglePanel()
    {
        if (selectionPanel == null) return;
        
        bool nextState = !selectionPanel.activeSelf;
        selectionPanel.SetActive(nextState);
        
        // Rescans only when opening, so images added to the folder while the panel is closed
        // appear on the next open.
        if (nextState) RefreshImageButtons();
    }

    public void RefreshImageButtons()
    {
        if (contentArea == null || buttonPrefab == null) return;

        // 古いボタンを削除（テクスチャとスプライトも。表示中の背景は残す）
        foreach (Transform child in contentArea)
        {
            Sprite oldSprite = child.GetComponent<Image>().sprite;
            // The displayed texture survives the cleanup. Every other button texture is destroyed,
            // because these textures are created at runtime and are not freed with the button
            // object.
            if (targetRawImage != null && oldSprite.texture == targetRawImage.texture) _keptTexture = oldSprite.texture;
            else Destroy(oldSprite.texture);
            Destroy(oldSprite);
            Destroy(child.gameObject);
        }

        if (!Directory.Exists(_folderPath)) return;

        string[] files = Directory.GetFiles(_folderPath);
        foreach (var filePath in files)
        {
            string ext = Path.GetExtension(filePath).ToLower();
            if (ext == ".jpg" || ext == ".jpeg" || ext == ".png" || ext == ".jfif" || ext == ".webp")
            {
                try
                {
                    byte[] bytes = File.ReadAllBytes(filePath);
                    // The 2x2 size is a placeholder; LoadImage resizes the texture to the decoded
                    // image.
                    Texture2D tex = new Texture2D(2, 2);
                    if (tex.LoadImage(bytes))
                    {
                        CreateButton(tex);
                    }
                    else
                    {
                        // LoadImageが失敗した場合のログ
                        Debug.LogWarning($"画像データの展開に失敗しました（形式不備の可能性）: {filePath}");
                        // A texture that failed to decode is destroyed so it does not linger
                        // unreferenced.
                        Destroy(tex);
                    }
                }
                catch (System.Exception e)
                {
                    Debug.LogError($"ファイル読み込みエラー: {filePath}\n{e.Message}");
                }
            }
        }
    }

    private void CreateButton(Texture2D tex)
    {
        GameObject btnObj = Instantiate(buttonPrefab, contentArea);
        Sprite spr = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        
        btnObj.GetComponent<Image>().sprite = spr;
        // The closure captures this button's texture, so each button sets its own image.
        btnObj.GetComponent<Button>().onClick.AddListener(() => SetBackground(tex));
    }

    public void SetBackground(Texture2D tex)
    {
        if (targetRawImage != null)
        {
            // 残しておいた以前の背景を破棄
            if (_keptTexture != null && _keptTexture != tex) Destroy(_keptTexture);
            targetRawImage.texture = tex;
            selectionPanel.SetActive(false);
        }
    }
}
