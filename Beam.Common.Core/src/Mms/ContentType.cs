/*
 * Lists MIME content types as constants and maps many of them to a file extension through a static
 * table built once in the static constructor. GetFileExtension looks up a type, and
 * GetContentTypeByExtension searches the table in reverse, from value to key. A null result covers
 * both a type with no entry and a type whose entry is null.
 */
namespace Beam.Common.Core.Mms
{
	using System.Collections.Generic;
	using System.Linq;

	public class ContentType
	{
		// application/*

		public const string MmsGeneric = "application/vnd.wap.mms-generic";
		/// <summary>
		/// MmsGeneric and the multipart types have no entry in Extensions, so GetFileExtension
		/// returns null for them.
		/// </summary>
		public const string MultipartMixed = "application/vnd.wap.multipart.mixed";
		public const string MultipartRelated = "application/vnd.wap.multipart.related";
		public const string MultipartAlternative = "application/vnd.wap.multipart.alternative";

		public const string TextPlain = "text/plain";
		public const string TextHtml = "text/html";
		public const string TextVcalendar = "text/x-vCalendar";
		public const string TextVcard = "text/x-vCard";

		public const string ImageUnspecified = "image/*";
		public const string ImageJpeg = "image/jpeg";
		/// <summary>
		/// Both image/jpeg and image/pjpeg map to ".jpeg", while image/jpg maps to ".jpg". A
		/// reverse lookup of ".jpeg" therefore yields just one of the two keys that share it.
		/// </summary>
		public const string ImageJpg = "image/jpg";
		public const string ImageGif = "image/gif";
		public const string ImageWbmp = "image/vnd.wap.wbmp";
		public const string ImagePng = "image/png";
		public const string ImageXMsBmp = "image/x-ms-bmp";
		public const string ImagePJpeg = "image/pjpeg";
		public const string ImageSvgXml = "image/svg+xml";
		public const string ImageTiff = "image/tiff";
		public const string ImageMicIcon = "image/vnd.microsoft.icon";
		public const string ImageWebp = "image/webp";

		public const string AudioUnspecified = "audio/*";
		public const string AudioAac = "audio/aac";
		public const string AudioAmr = "audio/amr";
		public const string AudioImelody = "audio/imelody";
		public const string AudioMid = "audio/mid";
		public const string AudioMidi = "audio/midi";
		public const string AudioMp3 = "audio/mp3";
		public const string AudioMpeg3 = "audio/mpeg3";
		public const string AudioMpeg = "audio/mpeg";
		public const string AudioMpg = "audio/mpg";
		public const string AudioMp4 = "audio/mp4";
		public const string AudioXMid = "audio/x-mid";
		public const string AudioXMidi = "audio/x-midi";
		public const string AudioXMp3 = "audio/x-mp3";
		public const string AudioXMpeg3 = "audio/x-mpeg3";
		public const string AudioXMpeg = "audio/x-mpeg";
		public const string AudioXMpg = "audio/x-mpg";
		public const string Audio3Gpp = "audio/3gpp";
		public const string AudioXWav = "audio/x-wav";

		/// <summary>
		/// Despite the audio name, this key is an application/ type. It maps to ".ogg", as
		/// AudioVorbis does.
		/// </summary>
		public const string AudioOgg = "application/ogg";
		public const string AudioVorbis = "audio/vorbis";
		public const string AudioWinMediaAudio = "audio/x-ms-wma";
		public const string AudioRealAudio = "audio/vnd.rn-realaudio";
		public const string AudioVndWave = "audio/vnd.wave";
		public const string AudioWebm = "audio/webm";

		public const string VideoUnspecified = "video/*";
		public const string Video3Gpp = "video/3gpp";
		public const string Video3G2 = "video/3gpp2";
		public const string VideoH263 = "video/h263";
		public const string VideoMp4 = "video/mp4";

		public const string AppSmil = "application/smil";
		public const string AppWapXhtml = "application/vnd.wap.xhtml+xml";
		public const string AppXhtml = "application/xhtml+xml";
		public const string AppDrmContent = "application/vnd.oma.drm.content";
		public const string AppDrmMessage = "application/vnd.oma.drm.message";
		public const string FilePdf = "application/pdf";
		public const string FileZip = "application/zip";

		/// <summary>
		/// Keys compare with the default ordinal, case-sensitive string comparer, so "image/PNG"
		/// finds no entry. A null value marks a known type that has no extension.
		/// </summary>
		private static readonly Dictionary<string, string> Extensions;

		static ContentType()
		{
			// Every key must appear once. The collection initializer calls Add, and a duplicate
			// would make this static constructor throw, leaving the whole class unusable.
			Extensions = new Dictionary<string, string>
			{
				{ TextPlain, null },
				{ TextHtml, ".html" },
				{ TextVcalendar, ".ics" },
				{ TextVcard, ".vcf" },

				{ ImageUnspecified, null },
				{ ImageJpeg, ".jpeg" },
				{ ImageJpg, ".jpg" },
				{ ImageGif, ".gif" },
				{ ImageWbmp, ".wbmp" },
				{ ImagePng, ".png" },
				{ ImageXMsBmp, ".bmp" },
				{ ImagePJpeg, ".jpeg" },
				{ ImageSvgXml, ".svg" },
				{ ImageTiff, ".tiff" },
				{ ImageMicIcon, ".ico" },
				{ ImageWebp, ".webp" },

				{ AudioUnspecified, null },
				{ AudioAac, ".aac" },
				{ AudioAmr, ".amr" },
				{ AudioImelody, ".imelody" },
				{ AudioMid, ".mid" },
				{ AudioMidi, ".midi" },
				{ AudioMp3, ".mp3" },
				{ AudioMpeg3, ".mp3" },
				{ AudioMpeg, ".mp3" },
				{ AudioMpg, ".mpg" },
				{ AudioMp4, ".mp4" },
				{ AudioXMid, ".midi" },
				{ AudioXMidi, ".midi" },
				{ AudioXMp3, ".mp3" },
				{ AudioXMpeg3, ".mp3" },
				{ AudioXMpeg, ".mp3" },
				{ AudioXMpg, ".mpg" },
				{ Audio3Gpp, ".3gpp" },
				{ AudioXWav, ".wav" },
				{ AudioOgg, ".ogg" },
				{ AudioVorbis, ".ogg" },
				{ AudioWinMediaAudio, ".wma" },
				{ AudioRealAudio, ".rm" },
				{ AudioVndWave, ".wav" },
				{ AudioWebm, ".webm" },

				{ VideoUnspecified, null },
				{ Video3Gpp, ".3gp" },
				{ Video3G2, ".3g2" },
				{ VideoH263, ".mpeg" },
				{ VideoMp4, ".mp4" },

				{ AppSmil, null },
				{ AppWapXhtml, ".xhtml" },
				{ AppXhtml, ".xhtml" },
				{ FilePdf, ".pdf" },
				{ FileZip, ".zip" },
				{ AppDrmContent, null },
				{ AppDrmMessage, null },
			};
		}

		public static string GetFileExtension(string contentType)
		{
			string extension = null;
			// A missing key leaves extension at null. A null contentType makes TryGetValue throw
			// ArgumentNullException.
			Extensions.TryGetValue(contentType, out extension);
			return extension;
		}

		public static string GetContentTypeByExtension(string extension)
		{
			// A linear scan that returns the first key whose value equals the argument. ".mp3" is
			// the value of six keys (AudioMp3, AudioMpeg3, AudioMpeg, AudioXMp3, AudioXMpeg3,
			// AudioXMpeg), so only one of them comes back. Passing null returns one of the types
			// mapped to null, and an unknown extension returns null.
			return Extensions.Where(pair => pair.Value == extension).Select(pair => pair.Key).FirstOrDefault();
		}
	}
}
