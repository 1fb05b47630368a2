// Stand-in for the device's screenshot plug-in (SNSCapture): a capture writes a blank PNG into
// Application.persistentDataPath on the next frame; SaveStorage copies it into the "Pictures" folder
// there, which stands for the device's picture storage.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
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
			File.WriteAllBytes( GetScreenshotFilePath(), BlankPng( 1, 1 ) );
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

	// A black RGB image: signature, IHDR, IDAT (zlib-packed rows, each led by filter byte 0), IEND.
	static byte[] BlankPng( int width, int height ) {
		MemoryStream ms = new MemoryStream();
		ms.Write( new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8 );
		byte[] ihdr = new byte[13];
		PutInt( ihdr, 0, width );
		PutInt( ihdr, 4, height );
		ihdr[8] = 8;	// bit depth
		ihdr[9] = 2;	// colour type RGB
		WriteChunk( ms, "IHDR", ihdr );
		MemoryStream packed = new MemoryStream();
		using( ZLibStream z = new ZLibStream( packed, CompressionLevel.Optimal, true ) ){
			byte[] row = new byte[1 + width * 3];
			for( int y = 0; y < height; y++ ) z.Write( row, 0, row.Length );
		}
		WriteChunk( ms, "IDAT", packed.ToArray() );
		WriteChunk( ms, "IEND", new byte[0] );
		return ms.ToArray();
	}

	static void WriteChunk( Stream s, string type, byte[] data ) {
		byte[] head = new byte[8];
		PutInt( head, 0, data.Length );
		Encoding.ASCII.GetBytes( type, 0, 4, head, 4 );
		s.Write( head, 0, 8 );
		s.Write( data, 0, data.Length );
		uint crc = 0xFFFFFFFF;
		crc = Crc( crc, head, 4, 4 );
		crc = Crc( crc, data, 0, data.Length );
		byte[] tail = new byte[4];
		PutInt( tail, 0, (int)~crc );
		s.Write( tail, 0, 4 );
	}

	static uint Crc( uint crc, byte[] b, int start, int count ) {
		for( int i = start; i < start + count; i++ ){
			crc ^= b[i];
			for( int k = 0; k < 8; k++ ) crc = ( crc & 1 ) != 0 ? ( crc >> 1 ) ^ 0xEDB88320 : crc >> 1;
		}
		return crc;
	}

	static void PutInt( byte[] b, int at, int v ) {
		b[at] = (byte)( v >> 24 ); b[at + 1] = (byte)( v >> 16 ); b[at + 2] = (byte)( v >> 8 ); b[at + 3] = (byte)v;
	}
}
