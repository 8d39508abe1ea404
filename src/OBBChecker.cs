/*
 * Gets the Android expansion (OBB) file in place before the game runs, and shows progress on a
 * slider and a label. Awake either loads the "main" scene at once or starts the DoDownloadOBB
 * coroutine. That coroutine and LaunchMainScene only set flags (mRestart, mTryDownloadAgain,
 * mOBBLoaded). Update reads these flags each frame, with mOBBLoaded checked first, then mRestart,
 * then mTryDownloadAgain. From them it restarts the Android activity through a Java plugin,
 * schedules a retry three seconds later, or shows how far the download has got.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;

public class OBBChecker : MonoBehaviour
{
	/// <summary>
	/// When false, Awake skips the OBB check and download and loads the main scene directly.
	/// </summary>
	[SerializeField]
	private bool IS_OBB = true;

	private const string TELRILIO_DEV_OBB_SERVER = "http://obb-dev.example/";
	private const string SNC_QA_OBB_SERVER = "http://obb-cdn.example/obb/QA/";
	private const string SNC_LIVE_OBB_SERVER = "http://obb-cdn.example/obb/Live/";
	private const string TELRILIO_OBB_SERVER = "http://obb-cdn.example/obb/TELRILIO/";
	
	[SerializeField]
	private UISlider progressBar;

	[SerializeField]
	private UILabel progressLabel;

	private bool mOBBLoaded = false;

	private bool mRestart = false;

	private WWW mOBBDownload = null;

	private bool mTryDownloadAgain = false;

	private bool mHaveLaunchedMainScene = false;

	/// <summary>
	/// Left at DateTime.MinValue until a restart is requested, so Update's seven-second wait passes
	/// from the first frame.
	/// </summary>
	private DateTime mActivityRestartTime;

	void Awake()
	{
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		if (IS_OBB == true)
		{
			string obbPath = GooglePlayDownloader.GetMainOBBPath(GooglePlayDownloader.GetExpansionFilePath());
			if (!string.IsNullOrEmpty(obbPath))
			{
				LaunchMainScene(true);
			}
			else
			{
				StartCoroutine(DoDownloadOBB());
			}
		}
		else
			LaunchMainScene(true);
	}

	public string GetLocalizedString(string text)
	{
		// Any language not listed falls through to English. A key that isn't listed gives
		// string.Empty. Each "downloading" text holds a {0:D2} slot that Update fills with a whole
		// percent.
		switch (Application.systemLanguage)
		{
		case SystemLanguage.French:
			switch (text)
			{
			case "error":
				return "Erreur lors du téléchargement des données de jeu. Veuillez réessayer ultérieurement.";
			case "unpacking":
				return "Décompression du contenu, veuillez patienter...";
			case "downloaded":
				return "Contenu téléchargé\u00A0! Redémarrage de l'application...";
			case "downloading":
				return "Téléchargement de contenu supplémentaire - {0:D2}\u00A0% effectués";
			case "invalid":
				return "Contenu non valide, nouvelle tentative...";
			default: return string.Empty;
			}
		case SystemLanguage.German:
			switch (text)
			{
			case "error":
				return "Spieldaten konnten nicht geladen werden. Bitte versuche es später erneut.";
			case "unpacking":
				return "Inhalte werden entpackt, bitte warten ...";
			case "downloaded":
				return "Inhalte heruntergeladen! App wird neu gestartet ...";
			case "downloading":
				return "Lade zusätzliche Inhalte herunter - {0:D2} % abgeschlossen";
			case "invalid":
				return "Inhalte ungültig, versuche es erneut ...";
			default: return string.Empty;
			}
		case SystemLanguage.Korean:
			switch (text)
			{
			case "error":
				return "게임 데이터 다운로드 중 오류 발생. 나중에 다시 시도하세요.";
			case "unpacking":
				return "콘텐츠 언팩 중. 잠시만 기다려 주세요...";
			case "downloaded":
				return "콘텐츠 다운로드 완료! 앱 다시 시작 중...";
			case "downloading":
				return "추가 콘텐츠 다운로드 중 - {0:D2}% 완료";
			case "invalid":
				return "유효하지 않은 콘텐츠 팩. 다시 시도 중...";
			default: return string.Empty;
			}
		case SystemLanguage.Portuguese:
			switch (text)
			{
			case "error":
				return "Error ao baixar os dados do jogo. Tente novamente mais tarde.";
			case "unpacking":
				return "Descompactando o conteúdo, aguarde um momento...";
			case "downloaded":
				return "Conteúdo baixado! Reiniciando o app...";
			case "downloading":
				return "Baixando conteúdo adicional - {0:D2}% concluído";
			case "invalid":
				return "Pacote de conteúdo inválido. Tentando novamente...";
			default: return string.Empty;
			}
		case SystemLanguage.Russian:
			switch (text)
			{
			case "error":
				return "Ошибка при загрузке данных игры. Повторите попытку позже.";
			case "unpacking":
				return "Распаковка контента, подождите...";
			case "downloaded":
				return "Контент загружен! Перезапуск приложения...";
			case "downloading":
				return "Загрузка дополнительного контента – завершено {0:D2}%";
			case "invalid":
				return "Недопустимый пакет контента, повторная попытка...";
			default: return string.Empty;
			}
		case SystemLanguage.Spanish:
			switch (text)
			{
			case "error":
				return "Error al descargar datos del juego. Inténtalo de nuevo más tarde.";
			case "unpacking":
				return "Preparando el contenido, un momento...";
			case "downloaded":
				return "¡Contenido descargado! Reiniciando la app...";
			case "downloading":
				return "Descargando contenidos adicionales - {0:D2}%";
			case "invalid":
				return "El paquete de contenidos no es válido. Reintentando...";
			default: return string.Empty;
			}
		default:
			switch (text)
			{
			case "error":
				return "Error downloading the game data. Please try again later.";
			case "unpacking":
				return "Unpacking content, one moment please...";
			case "downloaded":
				return "Content downloaded! Restarting app...";
			case "downloading":
				return "Downloading additional content - {0:D2}% complete";
			case "invalid":
				return "Content pack invalid, retrying...";
			default: return string.Empty;
			}
		}
	}

	IEnumerator DoDownloadOBB()
	{
		// Package name and versionCode come from the Android PackageManager. Both are used to
		// build the remote and local file names.
		var obb_version = 0;
		var obb_package = "";
		using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			var currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			obb_package = currentActivity.Call<string>("getPackageName");

			var packageInfo = currentActivity.Call<AndroidJavaObject>("getPackageManager")
				.Call<AndroidJavaObject>("getPackageInfo", obb_package, 0);

			obb_version = packageInfo.Get<int>("versionCode");
		}

		string expansionPath = GooglePlayDownloader.GetExpansionFilePath();
		// The expansion directory is created first so that File.Open below has a folder to write
		// into.
		if (!Directory.Exists(expansionPath))
			Directory.CreateDirectory(expansionPath);

		var host = SNC_LIVE_OBB_SERVER;

		var obbCompressionPostfix = ScalabilityMgr.GetCompressionType().ToString().ToLower();

		// For example, versionCode 12 requests "main.12.<package>.<postfix>.obb". The postfix is
		// the lowercased compression type.
		var obbFile = string.Format("main.{0}.{1}.{2}.obb", obb_version, obb_package, obbCompressionPostfix);
		
		Debug.Log("Downloading OBB: " + host + obbFile);

		// An unfinished request is reused rather than replaced.
		if (mOBBDownload == null)
		{
			mOBBDownload = new WWW(host + obbFile);
		}

		yield return mOBBDownload;

		// On failure only the flag is set. Update then clears it and starts
		// WaitAndRestartDownload.
		if (!string.IsNullOrEmpty(mOBBDownload.error) || !mOBBDownload.isDone)
		{
			Debug.Log("Error occurred downloading OBB: " + mOBBDownload.error);
			progressLabel.text = GetLocalizedString("error");
			mTryDownloadAgain = true;
		}
		else
		{
			//Start Restart helper service.
			AndroidJavaClass javaClass = new AndroidJavaClass("com.nexonm.ct.plugin.android.AndroidOBBCheckerActivity");
			AndroidJavaObject java = javaClass.CallStatic<AndroidJavaObject>("getInstance");
			java.Call("startRestartService");

			// save the file out
			string obbName = string.Format("{0}/main.{1}.{2}.obb", expansionPath, obb_version, obb_package);
			using (BinaryWriter writer = new BinaryWriter(File.Open(obbName, FileMode.Create)))
			{
				writer.Write(mOBBDownload.bytes);
				writer.Flush();
			}

			// Update acts on this next frame: it shows "unpacking" and asks the plugin to restart
			// the activity.
			mRestart = true;
		}

		// Cleared on both outcomes. This ends Update's progress branch, which requires a live,
		// unfinished request.
		mOBBDownload = null;
	}

	void Update()
	{
		// For seven seconds after restartActivity is called, Update does nothing, giving the
		// activity time to restart.
		if ((DateTime.Now - mActivityRestartTime).TotalSeconds < 7)
			return;

		if (mOBBLoaded)
		{
			// This branch runs every frame while mOBBLoaded holds. The first call with
			// mHaveLaunchedMainScene false only marks the scene launched. Any later call shows
			// "invalid" and sets the retry flag.
			LaunchMainScene(false);
		}
		else if (mRestart)
		{
			// Update progress
			progressLabel.text = GetLocalizedString("unpacking");

			AndroidJavaClass javaClass = new AndroidJavaClass("com.nexonm.ct.plugin.android.AndroidOBBCheckerActivity");
			AndroidJavaObject java = javaClass.CallStatic<AndroidJavaObject>("getInstance");
			java.Call("restartActivity");

			mRestart = false;
			mOBBLoaded = true;

			// The time is stamped after setting mOBBLoaded. The scene launch then waits out the
			// seven-second guard above.
			mActivityRestartTime = DateTime.Now;
		}
		else if (mTryDownloadAgain)
		{
			mTryDownloadAgain = false;
			// Stops any running download coroutine before the delayed retry, so only one
			// DoDownloadOBB runs at a time.
			StopAllCoroutines();
			StartCoroutine(WaitAndRestartDownload());
		}
		else if (!mTryDownloadAgain && mOBBDownload != null && !mOBBDownload.isDone)
		{
			// Update progress
			if (mOBBDownload.progress > 0.98f)
			{
				progressLabel.text = GetLocalizedString("downloaded");
			}
			else
				progressLabel.text = string.Format(GetLocalizedString("downloading"), (int)(mOBBDownload.progress * 100.0f));

			progressBar.value = mOBBDownload.progress;
		}
	}

	IEnumerator WaitAndRestartDownload()
	{
		// A three-second pause before asking the server again.
		yield return new WaitForSeconds(3);
		StopAllCoroutines();
		StartCoroutine(DoDownloadOBB());
	}

	private void LaunchMainScene(bool initialLoad)
	{
		// The level loads before the flags below are changed.
		Application.LoadLevel("main");

		// With initialLoad true, or on any call after the first, the label shows "invalid" and the
		// retry flag is set. A first call with initialLoad false only records the launch.
		if (mHaveLaunchedMainScene || initialLoad)
		{
			progressLabel.text = GetLocalizedString("invalid");
			mOBBLoaded = false;
			mTryDownloadAgain = true;
			mRestart = false;
		}

		mHaveLaunchedMainScene = true;
	}

}
