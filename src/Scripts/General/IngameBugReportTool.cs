using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Codecks;
using UnityEngine;

/// <summary>
/// Sends a bug report from the game as a Codecks card, with a screenshot and the save files attached if asked.
/// The caller's onFinished follows a sent report; a report that was not sent brings the bug report form back with its send issue notice.
/// </summary>
public class IngameBugReportTool : MonoBehaviour
{
    [SerializeField] private string reportToken;

    public static IngameBugReportTool Instance { get; private set; }

    private void Awake()
    {
        // The last instance to wake becomes Instance.
        Instance = this;
    }

    public IEnumerator ReportBug(bool attachScreenshot, bool attachSaveFiles, string description, Action onFinished)
    {
        Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();

        if (attachScreenshot)
        {
            // The screenshot has to be taken at the end of the frame, after rendering is complete.
            yield return new WaitForEndOfFrame();
            Texture2D screenshot = ScreenCapture.CaptureScreenshotAsTexture();
            files.Add("Screenshot.png", screenshot.EncodeToPNG());
            // A texture made at runtime is not freed on its own, so it is destroyed once encoded.
            Destroy(screenshot);
        }

        if (attachSaveFiles && Directory.Exists(Application.persistentDataPath))
        {
            // Only files directly in the folder are attached, keyed by file name.
            foreach (string path in Directory.GetFiles(Application.persistentDataPath))
            {
                try
                {
                    // An unreadable file is logged and skipped; the report is still sent without
                    // it.
                    files.Add(Path.GetFileName(path), File.ReadAllBytes(path));
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    Debug.LogWarning("Save file could not be attached: " + path + " (" + e.Message + ")");
                }
            }
        }

        bool isDone = false;
        bool isSent = false;
        // The callback may run later than this call returns, so the loop below waits for isDone.
        yield return CodecksCardCreator.CreateNewCard(reportToken, description, files, (success, message) =>
        {
            if (!success)
            {
                Debug.LogError("Bug report could not be sent: " + message);
            }
            isSent = success;
            isDone = true;
        });

        while (!isDone)
        {
            yield return null;
        }

        if (isSent)
        {
            onFinished?.Invoke();
        }
        else
        {
            // A failed send never calls onFinished; the form is brought back instead.
            ShowSendIssue();
        }
    }

    /// <summary>
    /// The report was not sent: the form comes back with its send issue notice, so the report can be sent again or closed.
    /// </summary>
    private void ShowSendIssue()
    {
        IngameBugReportMenu menu = IngameBugReportMenu.Instance;
        // If the form was closed while sending, nothing is shown.
        if (menu == null || !menu.IsOpen)
        {
            return;
        }

        menu.UIParent.SetActive(true);
        menu.SendIssueGO.SetActive(true);
        menu.ResumeSelection();
    }
}
