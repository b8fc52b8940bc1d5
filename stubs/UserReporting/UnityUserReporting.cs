// Stand-in for Unity User Reporting's client (Unity.Cloud.UserReporting.Plugin): with no reporting server, a sent report is written as JSON under persistentDataPath/UserReports/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Unity.Cloud.UserReporting.Plugin
{
	public static class UnityUserReporting
	{
		static UserReportingClient currentClient;

		// The client made by the last Configure (one is made on first use).
		public static UserReportingClient CurrentClient
		{
			get
			{
				if (currentClient == null) Configure();
				return currentClient;
			}
		}

		public static void Configure() => Configure(string.Empty);

		public static void Configure(string projectIdentifier)
		{
			currentClient = new UserReportingClient(projectIdentifier);
		}
	}

	public class UserReportingClient
	{
		readonly string projectIdentifier;
		readonly List<Action> frameActions = new List<Action>();
		readonly List<Action> endOfFrameActions = new List<Action>();
		readonly List<UserReportScreenshot> screenshots = new List<UserReportScreenshot>();
		int frameNumber;

		public UserReportingClient(string projectIdentifier)
		{
			this.projectIdentifier = projectIdentifier;
		}

		public bool IsSelfReporting { get; set; }
		public bool SendEventsToAnalytics { get; set; }
		public string ReportsFolder => Path.Combine(Application.persistentDataPath, "UserReports");

		// Runs what was asked during the last frame (UnityUserReportingUpdater calls it each frame).
		public void Update()
		{
			frameNumber++;
			Run(frameActions);
		}

		// Takes the screenshots asked for this frame.
		public void UpdateOnEndOfFrame()
		{
			Run(endOfFrameActions);
		}

		static void Run(List<Action> actions)
		{
			Action[] pending = actions.ToArray();
			actions.Clear();
			foreach (Action action in pending) action();
		}

		// Nothing is drawn, so the screenshot is a blank PNG of the screen's size, at most maximumWidth x maximumHeight.
		public void TakeScreenshot(int maximumWidth, int maximumHeight, Action<UserReportScreenshot> callback)
		{
			endOfFrameActions.Add(() =>
			{
				UserReportScreenshot screenshot = Blank(Math.Min(Screen.width, maximumWidth), Math.Min(Screen.height, maximumHeight));
				screenshots.Add(screenshot);
				callback?.Invoke(screenshot);
			});
		}

		UserReportScreenshot Blank(int width, int height)
		{
			width = Math.Max(1, width);
			height = Math.Max(1, height);
			Texture2D texture = new Texture2D(width, height);
			return new UserReportScreenshot
			{
				FrameNumber = frameNumber,
				Width = width,
				Height = height,
				DataBase64 = Convert.ToBase64String(texture.EncodeToPNG())
			};
		}

		// Builds a report with the device's metadata and the screenshots taken since the last report (at the end of the
		// frame, after the screenshots asked before it); the thumbnail is the last screenshot at 256 pixels at most.
		public void CreateUserReport(Action<UserReport> callback)
		{
			endOfFrameActions.Add(() =>
			{
				UserReport report = new UserReport { ProjectIdentifier = projectIdentifier };
				report.DeviceMetadata.Add(new UserReportNamedValue("Platform", Application.platform.ToString()));
				report.DeviceMetadata.Add(new UserReportNamedValue("Version", Application.version));
				report.DeviceMetadata.Add(new UserReportNamedValue("OperatingSystem", System.Runtime.InteropServices.RuntimeInformation.OSDescription));
				report.DeviceMetadata.Add(new UserReportNamedValue("ProcessorCount", System.Environment.ProcessorCount.ToString()));
				report.DeviceMetadata.Add(new UserReportNamedValue("ScreenSize", Screen.width + "x" + Screen.height));
				report.Screenshots.AddRange(screenshots);
				screenshots.Clear();
				int last = report.Screenshots.Count - 1;
				int w = last >= 0 ? report.Screenshots[last].Width : Screen.width;
				int h = last >= 0 ? report.Screenshots[last].Height : Screen.height;
				float scale = Math.Min(1f, 256f / Math.Max(1, Math.Max(w, h)));
				report.Thumbnail = Blank((int)(w * scale), (int)(h * scale));
				callback?.Invoke(report);
			});
		}

		// Writes the report to ReportsFolder/<Identifier>.json, then reports progress and the result.
		public void SendUserReport(UserReport userReport, Action<float, float> progressCallback, Action<bool, UserReport> callback)
		{
			frameActions.Add(() =>
			{
				bool success;
				try
				{
					Directory.CreateDirectory(ReportsFolder);
					File.WriteAllText(Path.Combine(ReportsFolder, userReport.Identifier + ".json"), JsonConvert.SerializeObject(userReport, Formatting.Indented));
					success = true;
				}
				catch (IOException e)
				{
					Debug.LogException(e);
					success = false;
				}
				// The progress callback fires once, at (1, 1), after the file is written. The
				// Unity client reports upload progress while it posts.
				progressCallback?.Invoke(1f, 1f);
				callback?.Invoke(success, userReport);
			});
		}
	}

	// Drives the current client: its frame work, then its end-of-frame work (the game starts it as a coroutine each frame).
	public class UnityUserReportingUpdater : IEnumerator
	{
		int step;

		public object Current { get; private set; }

		public bool MoveNext()
		{
			if (step == 0)
			{
				UnityUserReporting.CurrentClient.Update();
				Current = new WaitForEndOfFrame();
				step = 1;
				return true;
			}
			if (step == 1)
			{
				UnityUserReporting.CurrentClient.UpdateOnEndOfFrame();
				Current = null;
				step = 2;
			}
			return false;
		}

		public void Reset()
		{
			step = 0;
		}
	}
}
