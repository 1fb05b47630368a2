/*
 * Downloads voice asset bundles and then loads their audio clips, driven one step per frame by a
 * state machine in Update over the master load-data table. setLoadData starts the download pass:
 * for each entry whose num ends in 1, it builds a bundle file name from dir_name, fetches the file
 * unless it already exists in persistent storage, and writes it there. setVoiceData starts the
 * read pass, which opens each bundle file, loads one clip per entry and hands it to SoundManager.
 * Both passes reset and advance loadCount, so starting one while the other runs restarts from the
 * first entry in the new pass.
 */
namespace SE.NetClient {
	using System.Collections;
	using System.IO;
	using System.Security.Cryptography;
	using UnityEngine;

	public class loadData : MonoBehaviour {
		/// <summary>
		/// The download pass runs Connect, Wait and Receive, and the read pass runs ReadBefore,
		/// Read, ReadWait, ReadAsset and ReadAssetWait; both end in LoadEnd. States with no case in
		/// Update, such as None, Wait and LoadEnd, leave Update idle.
		/// </summary>
		public enum State {
			None = 0,		///	未処理
			Connect,		///	接続開始
			Wait,			///	接続開始待ち
			Receive,		///	受信終了
			LoadEnd,		///	ロード終了
			ReadBefore,
			ReadBeforeWait,
			Read,
			ReadWait,
			ReadAsset,
			ReadAssetWait,
			Error,			///	エラー
			PopupWaiting,	///	ポップアップ表示からOKクリックまで
		}

		//	1回のアップデート取得で必要な情報
		private class ConnectData {
			public string mUrl;						//	アップデートチェックサーバーURL
			public string mParam;					//	（未処理）PHPへのパラメータ
			public string mHashName;				//	アップデートファイル名

			public DataReciveDelegate mOnDataRecive;

			public ConnectData(string url, string param, string hashname, DataReciveDelegate callback) {
				mUrl = url;
				mHashName = hashname;
				mParam = param;
				mOnDataRecive = callback;
			}
		}

		/// <summary>
		/// 受信デリゲート
		/// </summary>
		/// <param name="reciveText"></param>
		public delegate void	DataReciveDelegate(string reciveText);

		private State state;					//	遷移ステート

		//	保存
		private string filename;				//	保存用パス

		/// <summary>
		/// Bytes of the last completed download; Save writes exactly this buffer to filename.
		/// </summary>
		public byte[] bufraw;					//	保存データ
		/// <summary>
		/// Filled from Parameter in Start and Initialize and null until then, which checkAllData
		/// treats as not loaded.
		/// </summary>
		private DataBase.MstLoadData[] mstLoadData;

		/// <summary>
		/// Index of the current row in mstLoadData, also reported as the processed count by
		/// alreadyLoadVoiceCount.
		/// </summary>
		private int loadCount;
		private int readCount;
		private string extName = ".mp3";


		/// <summary>
		/// Static, so it survives across instances; it is cleared when a read pass begins and set
		/// after the last row is read.
		/// </summary>
		private static bool alreadyVoiceLoad = false;
		
		//	読込
		private WWW    r_www;
		private AssetBundle        bundle;
		private AssetBundleRequest request;
		/// <summary>
		/// Directory number of the bundle currently open; readDataStart compares it with
		/// read_servent_num_bef to decide whether a new file must be opened.
		/// </summary>
		private int read_servent_num = 0;
        /// <summary>
        /// Clip number taken from the last two digits of the row's num.
        /// </summary>
        private int read_idx = 0;
		private int read_servent_num_bef = 0;
		/// <summary>
		/// Set while the readAsset coroutine runs; ReadAssetWait polls it to know when to advance.
		/// </summary>
		private bool is_read_asset = false;

		//	保存
		private ConnectData NowConnect;

		/// <summary>
		/// インスタンス取得
		/// </summary>
		protected static loadData instance = null;
		/// <summary>
		/// Looks up the scene's loadData component on first access and caches it in the static
		/// field; returns null when none exists.
		/// </summary>
		public static loadData Instance {
			get {
				if (instance == null) {
					instance = (loadData)FindObjectOfType(typeof(loadData));
				}
				return instance;
			}
		}

		void Start() {
			mstLoadData = Parameter.Instance.GetLoadDataAll();
		}
		public void Initialize()
        {
			mstLoadData = Parameter.Instance.GetLoadDataAll();

        }
		public void setLoadData() {
			loadCount = 0;
			state = State.Connect;
		}
		public void setVoiceData(bool nowloadingDispFlag) {
			loadCount = 0;
			state = State.ReadBefore;
			readCount = 0;
			if(nowloadingDispFlag) Module.GetInstance().ShowNowLoading(Module.NowLoadingType.CTLD);
		}
		
		/// <summary>
		/// Treats the download as complete when the bundle file for the last table row exists;
		/// earlier rows' files are not checked. Example: a last dir_name of "12" checks for
		/// kenkivoice012.
		/// </summary>
		public bool checkAllData() {
			if(mstLoadData == null) return false;
			string path = "";

			filename = Application.persistentDataPath + "/" + path;
			filename += string.Format("kenkivoice{0:000}", int.Parse(mstLoadData[mstLoadData.GetLength(0) - 1].dir_name));
			if (!CheckFile()) {
				return false;
			}
			
			return true;
		}		
		void Update () {
			string path = "";

			// Runs one step per frame; states without a case, including Wait while a download is
			// in flight, stay unchanged until a callback or a setter moves the state.
			switch (state) {
				case State.Connect:
					if(loadCount >= mstLoadData.GetLength(0)) {
						state = State.LoadEnd;
						break;
					}
					// Only rows whose num ends in 1 start a bundle. For example, num 1201 is
					// fetched, while 1202 is skipped with loadCount advanced.
					if(mstLoadData[loadCount].num % 10 == 1) {
						string fname = string.Format("kenkivoice{0:000}", int.Parse(mstLoadData[loadCount].dir_name));
						filename = Application.persistentDataPath + "/" + path + fname;
					}else {
						loadCount++;
						break;
					}
					string url = string.Empty;
					// Define.voice_server_dir picks the base server: 1 and 2 select two
					// alternative hosts, and any other value selects the default one; the Android
					// folder is appended in every case.
					if(Define.voice_server_dir == 1){
						url = "http://dev.voice-assets.example/AssetBundles/";
					}else if(Define.voice_server_dir == 2){
						url = "http://staging.voice-assets.example/AssetBundles/";
					}else{
						url = "https://cdn.voice-assets.example/app/0.4/AssetBundles/";
					}
					url += "Android/";
					string fileName = string.Format("kenkivoice{0:000}", int.Parse(mstLoadData[loadCount].dir_name));
					NowConnect = new ConnectData(url + fileName, string.Empty, null, null);
					
					// An existing local file skips the request and goes straight to Receive, so
					// rerunning the pass fetches only missing bundles.
					if(!CheckFile()){
						state = State.Wait;
						// 通信部分
						new AutoRetryWWWClient(this, NowConnect.mUrl, NowConnect.mParam, (AutoRetryWWWClient.EndState endState, WWW www) => {
							Debug.Log("通信完了 : " + NowConnect.mUrl);
							if (www != null) {
								this.bufraw = www.bytes;
								Save();
								this.state = State.Receive;
							} else {
								loadCount++;
								this.state = State.Connect;
							}
						});
					}else{
						state = State.Receive;
					}
					break;
				// Advances past the finished row and either ends the pass or returns to Connect.
				case State.Receive:
					loadCount++;
					if(loadCount >= mstLoadData.GetLength(0)) {
						state = State.LoadEnd;
					}else{
						state = State.Connect;
					}
					break;
				// Clears the static loaded flag and resets the open-directory number to 0, so the
				// first row's bundle is opened unless its directory number is also 0.
				case State.ReadBefore:
					state = State.Read;
					alreadyVoiceLoad = false;
					read_servent_num = 0;
					break;
				case State.Read:
					path = "";
					string fname2 = string.Format("kenkivoice{0:000}", int.Parse(mstLoadData[loadCount].dir_name));
					filename = Application.persistentDataPath + "/" + path + fname2;

					read_servent_num_bef = read_servent_num;
					read_servent_num = int.Parse(mstLoadData[loadCount].dir_name);
					string wk = mstLoadData[loadCount].num.ToString();
					// The clip index is the last two digits of num, so num must have at least two
					// digits. For example, num 1203 gives "03", which is index 3.
					read_idx = int.Parse(wk.Substring(wk.Length-2));
					// readDataStart opens a new file only when the directory number changed since
					// the previous row; otherwise the request already held in r_www is reused.
					readDataStart(filename);
					state = State.ReadWait;
					break;
				case State.ReadWait:
					// Waits until the file request finishes; a request error skips the clip by
					// jumping to ReadAssetWait with the busy flag already cleared.
					if(r_www != null) {
						if(r_www.isDone){
							if(r_www.error != null){
								state = State.ReadAssetWait;
								is_read_asset = false;
							}else{
								state = State.ReadAsset;
							}
						}
					}
					break;
				case State.ReadAsset:
					// The flag is raised before the coroutine starts, so ReadAssetWait cannot
					// advance early.
					is_read_asset = true;
					StartCoroutine(readAsset());
					state = State.ReadAssetWait;
					break;
				case State.ReadAssetWait:
					// Once the clip is stored or skipped, moves to the next row; after the last
					// one it hides the loading indicator and marks voices as loaded.
					if(!is_read_asset){
						loadCount++;
						if(loadCount >= mstLoadData.GetLength(0)) {
							Module.GetInstance().HideNowLoading(Module.NowLoadingType.CTLD, false);
							alreadyVoiceLoad = true;
							state = State.LoadEnd;
						}else{
							state = State.Read;
						}
					}
					break;
			}
		}
		
		/// <summary>
		/// Reports loading in progress for every state except LoadEnd, including the initial None
		/// state.
		/// </summary>
		public bool IsLoadData() {
			if(state == State.LoadEnd) return false;
			return true;
		}
		
		public bool IsAlreadyVoiceLoad()
        {
			return alreadyVoiceLoad;
        }

		public int getAllVoiceCount()
        {
			return mstLoadData.GetLength(0);
        }
		public int alreadyLoadVoiceCount()
		{
			return loadCount;
		}

		/// <summary>
		/// FileMode.Create replaces any existing file of the same name with the whole download
		/// buffer.
		/// </summary>
		public void Save() {
			Debug.Log("come to Save(). filename=" + filename);
			using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write)) {
				fs.Write (bufraw, 0, bufraw.Length);
			}
		}
		
		public bool Load(string file_name, int Num, int seqNum) {
			Debug.Log("come to Load(). filename=" + file_name);

			if(System.IO.File.Exists(file_name)) {
				return true;
			}else {
				return false;
			}
		}

		
		private bool CheckFile() {
			return File.Exists(filename);
		}
		
		
		private string url;
		
		/// <summary>
		/// Stores a file URL built from file_name. When the directory changed, it unloads the
		/// previous bundle while keeping assets already loaded from it (Unload(false)), disposes
		/// the old request and starts a new one.
		/// </summary>
		public void	readDataStart(string file_name) {
			url = "file://" + file_name;
			
			if(this.read_servent_num != this.read_servent_num_bef){
				if(bundle != null) {
					bundle.Unload(false);
					bundle = null;
				}
				if(r_www != null) {
					r_www.Dispose();
				}
				r_www = new WWW(url);
			}
		}
		
		/// <summary>
		/// Takes the bundle from the finished request, loads the clip named from directory and
		/// index asynchronously, and passes it to SoundManager with loadCount + 1 as the position.
		/// Example: directory 12 and index 3 load Vo012_003. A missing bundle clears the busy flag
		/// at once so the pass moves on.
		/// </summary>
		private IEnumerator readAsset() {
			bundle  = r_www.assetBundle;
			if(bundle == null) {
				is_read_asset = false;
				yield break;
			}
			string  f_name = string.Format("Vo{0:000}_{1:000}", read_servent_num, read_idx);
				Debug.Log(f_name);
			request = bundle.LoadAssetAsync(f_name, typeof(AudioClip));
			yield return request;
			SoundManager.Instance.SetVoiceClip(request.asset as AudioClip, this.read_servent_num, loadCount + 1);
			is_read_asset = false;
		}
		//
		// 暗号化前のAssetBundleを返す
		//
		
		private byte[] DecryptOriginal(byte[] buf) {
			//フレームヘッダの状態確認用XOR値
			byte[] header_xor = new byte[] { 0x00, 0x00, 0x00, 0x00 };
			long N;
			long addr;
			byte[] buf2 = null;
			
			if (buf == null) {
				return null;
			}
			//// WAVファイルか？ヘッダチェック
			if ( buf[0] != 'R' || buf[1] != 'I' || buf[2] != 'F' || buf[3] != 'F' ) {
				//// WAVファイルの場合は暗号化もされていないとして処理を無視
				return buf;
			}
			
			//// 先頭から3072バイト内からフレームの探索開始を探す
			
			//// 探索は3071～0まで、2バイトおきにする
			for (N = 3071; N >= 0; N -= 2) {
				//// フレームをさがす
				addr = 66 + N;
				
				// Walks offsets 66 + N for N = 3071 down to 1 in steps of 2, rewriting four bytes
				// at each offset from the byte found there and header_xor; the buffer must be at
				// least 3141 bytes long.
				int xorval = buf[addr];
				for (int i = 0;i < 4 ; i++) {
					buf[addr+i] = (byte)(xorval ^ header_xor[i]);
				}
			}
			
			//// 末尾から256バイト内からフレームの探索開始を探す
			
			//// 探索は255～0まで、2バイトおきにする
			for (N = 255; N >= 0; N -= 2) {
				//// フレームをさがす
				addr = buf.Length - 4 - N;
				
				// The same rewrite near the end of the buffer: addr runs from buf.Length - 259 up
				// to buf.Length - 5 in steps of 2.
				int xorval = buf[addr];
				for (int i = 0;i < 4 ; i++) {
					buf[addr+i] = (byte)(xorval ^ header_xor[i]);
				}
			}
			
			long size = 0;
			addr = 75;
			// Reads a four-byte size with seven bits per byte, most significant byte first at
			// offset 72, as an ID3v2 tag size is stored. Example: bytes 0, 0, 2, 1 give 2 × 128 +
			// 1 = 257.
			size += ( ( buf[addr]        & 0x7f ) );
			size += ( ( buf[addr - 1L] & 0x7f ) << 7 );
			size += ( ( buf[addr - 2L] & 0x7f ) << 14 );
			size += ( ( buf[addr - 3L] & 0x7f ) << 21 );
			
			//// 次のヘッダに行く(ID3v2なのでID3も考慮する)
			long fpos = 66 + size + 10;
			
			// Steps through frames starting just after the tag (66 + size + 10) and stops at the
			// first position whose first two bytes are not exactly 0xFF and 0xE0.
			while ( buf.Length > fpos ) {
				//// 4バイトデコードする
				for (int i = 0;i < 4 ; i++) {
					buf[ fpos + i ] = (byte)( buf[ fpos + i ] ^ header_xor[ i ] );
				}
				
				//// 同期コードの確認
				if ( buf[ fpos ] != 0xff ) {
					break;
				}
				
				//// (W)
				if ( buf[ fpos + 1 ] != 0xe0 ) {
					break;
				}
				
				int [] BITRATE = new int[] {
					0,
					  32,
					  40,
					  48,
					  56,
					  64,
					  80,
					  96,
					  112,
					  128,
					  160,
					  192,
					  224,
					  256,
					  320
				};
				
				//// ビットレート
				int dword = 0;
				// The top four bits of the third header byte index BITRATE, and bits 2–3 index
				// SAMPRATE.
				dword = ( buf[ fpos + 2 ] & 0xf0 ) >> 4;
				dword &= 0xf;
				int bitrate = BITRATE[ dword ];
				
				//// サンプリングレート
				int [] SAMPRATE = new int[] {
					44,
					  48,
					  32
				};
				dword = ( buf[ fpos + 2 ] & 0x0c ) >> 2;
				dword &= 0x3;
				// Frame length is 144 × bitrate / samprate with integer division; for 128 and 44
				// this is 18432 / 44 = 418.
				int samprate = SAMPRATE[ dword ];
				
				//// パディングビット
				dword = ( buf[ fpos + 2 ] & 0x02 ) >> 1;
				dword &= 0x1;
				bool padding = ( dword == 1 );
				
				//// フレームサイズ
				long framesize = ( 144 * bitrate / samprate );
				
				//// 次の同期コードに行く
				fpos += framesize;
				
			}
			
			//// buf2に復号化データ(ファイルデータ部分のみ)をコピーする
			buf2 = new byte[ buf.Length - ( 66 ) ];
			
			// Returns a copy without the first 66 bytes, so the result is 66 bytes shorter than
			// the input.
			for(int i = 0; i < buf2.Length; ++i) {
				buf2[ i ] = buf[ 66 + i ];
			}
			
			return buf2;
		}
		
		//配列の入れ替え方法 Byteを浮動小数に
		private float[] ConvertByteToFloat(byte[] array)
		{
			// Reads big-endian 32-bit floats: on little-endian hosts each four-byte group is
			// reversed in place, which also changes the caller's array. Bytes beyond the last
			// multiple of four are ignored, so 10 bytes yield 2 floats.
			float[] floatArr = new float[array.Length / 4];
			for (int i = 0; i < floatArr.Length; i++)
			{
				if (System.BitConverter.IsLittleEndian)
					System.Array.Reverse(array, i * 4, 4);
				floatArr[i] = System.BitConverter.ToSingle(array, i * 4);
			}
			return floatArr;
		}
	}
}
