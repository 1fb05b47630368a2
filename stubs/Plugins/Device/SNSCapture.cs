// Stand-in for the device's screenshot plug-in (SNSCapture): a capture writes a blank PNG into
// Application.persistentDataPath on the next frame; SaveStorage copies it into the "Pictures" folder
// there, which stands for the device's picture storage.
using System;
using System.IO;
using UnityEngine;

public class SNSCapture {
	static SNSCapture instance;
	public static SNSCapture Instance {
		get {
			if( instance == null ) instance = new SNSCapture();
			return instance;
		}
	}

	bool finished = false;

	SNSCapture() {
	}

	public string GetScreenshotFilePath() {
		return Path.Combine( Application.persistentDataPath, "screenshot.png" );
	}

	// The shot is taken at the end of the frame, as on the device, so it is finished by the next frame.
	public void StartCaptureScreenshot() {
		finished = false;
		Host.Later( () => {
			File.WriteAllBytes( GetScreenshotFilePath(), BlankPng );
			finished = true;
		} );
	}

	public bool IsFinishCaptureScreenshot() {
		return finished;
	}

	public void SaveStorage() {
		string dir = Path.Combine( Application.persistentDataPath, "Pictures" );
		Directory.CreateDirectory( dir );
		File.Copy( GetScreenshotFilePath(), Path.Combine( dir, "screenshot_" + DateTime.Now.ToString( "yyyyMMddHHmmssfff" ) + ".png" ), true );
	}

	// A 1x1 black RGB PNG.
	static readonly byte[] BlankPng = {
		137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 0, 1, 0, 0, 0, 1, 8, 2, 0, 0, 0, 144, 119, 83, 222,
		0, 0, 0, 12, 73, 68, 65, 84, 120, 218, 99, 96, 96, 96, 0, 0, 0, 4, 0, 1, 200, 234, 235, 249, 0, 0, 0, 0, 73, 69, 78, 68, 174, 66, 96, 130
	};
}
