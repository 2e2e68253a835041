/*
 * Enumerates registered DirectShow filters through IFilterMapper2 for one category per call: 'a'
 * audio, 'v' video, 'o' a set of other major types, and 'g' any type with no input pin needed.
 * Each filter found is stored as a Codec holding its CLSID, name and lowercased DLL path. Every
 * moniker is bound to a base filter to read its CLSID, then the HKLM CLSID key and its
 * InprocServer32 subkey supply a fallback name and the file path. Run 'g' after the other
 * categories, because that pass removes from G every codec whose GUID is already in V, A or O.
 * Reset clears A, V and O but not G.
 */
#region using

using System.Collections.Generic;
using DirectShowLib;
using BrinoNor;
using Microsoft.Win32;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using BrinoNor.Algoritms;
using BrinoNor.Media;

#endregion

namespace CodecInstaller
{
	internal class DetectionEngine
	{
		#region init

		List<Codec> codecInstallatiDirectShowA;
		internal List<Codec> CodecInstallatiDirectShowA
		{
			get { return codecInstallatiDirectShowA; }
			private set { codecInstallatiDirectShowA = value; }
		}

		List<Codec> codecInstallatiDirectShowV;
		internal List<Codec> CodecInstallatiDirectShowV
		{
			get { return codecInstallatiDirectShowV; }
			private set { codecInstallatiDirectShowV = value; }
		}

		List<Codec> codecInstallatiDirectShowO;
		internal List<Codec> CodecInstallatiDirectShowO
		{
			get { return codecInstallatiDirectShowO; }
			private set { codecInstallatiDirectShowO = value; }
		}

		List<Codec> codecInstallatiDirectShowG;
		internal List<Codec> CodecInstallatiDirectShowG
		{
			get { return codecInstallatiDirectShowG; }
			private set { codecInstallatiDirectShowG = value; }
		}

		/// <summary>
		/// Lower bound passed to EnumMatchingFilters; filters with a lower merit are not returned.
		/// </summary>
		private uint minimumFilterMerit = 0x200001u;

		internal uint MinimumFilterMerit
		{
			get { return minimumFilterMerit; }
			set { minimumFilterMerit = value; }
		}

		/// <summary>
		/// These values persist between calls; every case of the switch sets inputPinRequired
		/// before enumerating, and outputPinRequired stays true.
		/// </summary>
		bool inputPinRequired = true;
		bool outputPinRequired = true;

		#endregion


		/// <summary>
		/// Replaces the list for the chosen category with a new one, enumerates the matching
		/// filters and adds each filter that resolves fully; any filter that fails a step is
		/// skipped.
		/// </summary>
		public void codecInstallatiDaDirectShow(char tipo)
		{
			List<Codec> codecInstallati;
			Guid[] guide;
			switch (tipo)
			{
			case 'a':
				codecInstallatiDirectShowA = new List<Codec>();
				codecInstallati = codecInstallatiDirectShowA;
				// The array holds major-type/subtype pairs, and Guid.Empty as the subtype matches
				// any subtype. Length/2 gives the pair count: 1 here, 7 for 'o', and 0 for 'g',
				// which matches any type.
				guide = new Guid[2]
				        {
				            MayorTypes.MEDIATYPE_Audio,
				            Guid.Empty
				        };
				inputPinRequired = true;
				break;
			case 'v':
				codecInstallatiDirectShowV = new List<Codec>();
				codecInstallati = codecInstallatiDirectShowV;
				guide = new Guid[2]
				        {
				            MayorTypes.MEDIATYPE_Video,
				            Guid.Empty
				        };
				inputPinRequired = true;
				break;
			case 'o':
				codecInstallatiDirectShowO = new List<Codec>();
				codecInstallati = codecInstallatiDirectShowO;
				guide = new Guid[14]
				        {
				            MayorTypes.MEDIATYPE_AUXLine21Data,
				            Guid.Empty,
				            MayorTypes.MEDIATYPE_LMRT,
				            Guid.Empty,
				            MayorTypes.MEDIATYPE_Text,
				            Guid.Empty,
				            MayorTypes.MEDIATYPE_Timecode,
				            Guid.Empty,
				            MayorTypes.MEDIATYPE_URL_STREAM,
				            Guid.Empty,
				            MayorTypes.MEDIATYPE_Midi,
				            Guid.Empty,
				            MayorTypes.MEDIATYPE_VBI,
				            Guid.Empty
				        };
				inputPinRequired = true;
				break;
			case 'g':
				codecInstallatiDirectShowG = new List<Codec>();
				codecInstallati = codecInstallatiDirectShowG;
				guide = new Guid[0];
				inputPinRequired = false;
				break;
			default:
				// Any other character throws before any list is replaced.
				throw new ApplicationException("eh?");
			}


			IFilterMapper2 pMapper = null;
			Int32 hr;
			try
			{
				pMapper = (IFilterMapper2)new FilterMapper2();
			}
			catch (Exception ex)
			{
				// If the mapper cannot be created, a dialog is shown and the method returns,
				// leaving the new list empty.
				System.Windows.Forms.MessageBox.Show("An error occurred while trying to enumerate filters:\r\n" + ex.Message + "\r\n\r\nBe sure you have an recent DirectX version on your system.", System.Windows.Forms.Application.ProductName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
				return;
			}
			if (pMapper == null)
			{
				throw new Exception("pMapper == null");
			}
			hr = pMapper.EnumMatchingFilters(out IEnumMoniker pEnum, 0, false, (Merit)minimumFilterMerit, inputPinRequired, guide.Length / 2, guide, null, null,
				false, outputPinRequired, 0, null, null, null);
			var errors = new List<string>();
			IMoniker[] pMoniker = new IMoniker[1];
			// ReSharper disable once RedundantAssignment
			IntPtr pNumFetched = new IntPtr(0);
			if (pEnum == null)
			{
				throw new Exception("pEnum == null");
			}
			while (true)
			{
				try
				{
					// Next returns nonzero once no monikers remain, which ends the loop. An access
					// violation also ends enumeration early.
					if (pEnum.Next(1, pMoniker, pNumFetched) != 0)
					{
						break;
					}
				}
				catch (AccessViolationException)
				{
					errors.Add("Access violation");
					break;
				}

				Guid iidBaseFilter = new Guid("56a86895-0ad4-11ce-b03a-0020af0ba770");

				// How many did we get?
				for (Int32 i = 0; i < 1; i++)
				{
					// Skip null entries.
					if (pMoniker[i] == null)
					{
						continue;
					}

					IPropertyBag pBagCat;
					try
					{
						pBagCat = pMoniker[i] as IPropertyBag;
						if (pBagCat == null)
						{
							continue;
						}
					}
					catch
					{
						continue;
					}
					object pFilterObj = null;
					try
					{
						try
						{
							hr = UnsafeNativeMethods.BindMoniker(pMoniker[i], 0u, ref iidBaseFilter, out pFilterObj);
							if (hr != 0)
							{
								// This one HRESULT is skipped without being recorded; any other
								// binding failure adds its text to errors.
								if (hr != -2147220876)
								{
									errors.Add(DsError.GetErrorText(hr));
								}
								continue;
							}
						}
						catch (Exception)
						{
							continue;
						}

						IPersist pPersist;
						try
						{
							pPersist = (IPersist)pFilterObj;
						}
						catch (InvalidCastException)
						{
							continue;
						}
						// Get the CLSID, skipping to the next if it fails
						Guid clsid;
						try
						{
							pPersist.GetClassID(out clsid);
						}
						catch (InvalidCastException)
						{
							continue;
						}
						catch (AccessViolationException)
						{
							errors.Add("Access violation");
							continue;
						}

						// Locate the filter in the registry
						IErrorLog pErrorLog = null;
						// A filter with no CLSID key under HKLM is skipped.
						using (
							RegistryKey clsidKey =
								Registry.LocalMachine.OpenSubKey("SOFTWARE\\Classes\\CLSID\\{" + clsid + "}",
									false))
						{
							if (clsidKey == null)
							{
								continue;
							}

							// Allocate the Structure
							var codec = new Codec(clsid);
							codec.FourCC = DsToString.MediaSubTypeToString(clsid);

							// Get the friendly name
							object oPropName;
							// The FriendlyName from the property bag is used first; if it is
							// missing or not a string, the CLSID key's default value is used
							// instead.
							hr = pBagCat.Read("FriendlyName", out oPropName, pErrorLog);
							if (hr == 0)
							{
								codec.Descrizione = oPropName as string;
							}
							// If the friendly name is empty, use the default value
							if (codec.Descrizione == null)
							{
								// Get the value
								codec.Descrizione = clsidKey.GetValue(null) as string;
							}

							using (RegistryKey fileKey = clsidKey.OpenSubKey("InprocServer32", false))
							{
								// if the subkey wasn't found, there's no need to continue
								if (fileKey == null)
								{
									continue;
								}

								// Get the value
								string filepath = fileKey.GetValue(null) as string;
								if (filepath == null)
								{
									continue;
								}
								try
								{
									// A relative path is joined to the system folder, so
									// "quartz.dll" becomes "<system folder>\quartz.dll"; the
									// result is then lowercased. A path with invalid characters
									// makes IsPathRooted throw, and the filter is skipped.
									codec.Percorso =
										(Path.IsPathRooted(filepath)
										 	? filepath
										 	: Environment.GetFolderPath(Environment.SpecialFolder.System) + '\\' + filepath).
											ToLowerInvariant();
								}
								catch (ArgumentException)
								{
									continue;
								}
								// A codec is added only after it has a CLSID key, an
								// InprocServer32 value and a usable path.
								codec.IsRecognized = true;
								codecInstallati.Add(codec);
							}
						}
						// Ends this moniker here after a successful add; the finally releases it.
						continue;
					}
					catch (COMException)
					{
						;
						// Ignore errors
					}
					catch (FileNotFoundException)
					{
						// Ignore errors
					}
					catch (OutOfMemoryException)
					{
					}
					finally
					{
						// This block runs on every exit from the try, including each continue, so
						// the filter, bag and moniker are released whether or not the codec was
						// added.
						if (pFilterObj != null)
						{
							if (Marshal.IsComObject(pFilterObj))
							{
								Marshal.ReleaseComObject(pFilterObj);
							}
							pFilterObj = null;
						}
						// The bag and moniker are released here, so a continue from inside the try
						// releases them too.
						try
						{
							if (pBagCat != null)
							{
								Marshal.ReleaseComObject(pBagCat);
							}
							if (pMoniker[i] != null)
							{
								Marshal.ReleaseComObject(pMoniker[i]);
							}
						}
						catch
						{
						}
					}
				}
			}
			try
			{
				// Release COM objects
				if (Marshal.IsComObject(pMapper))
				{
					Marshal.ReleaseComObject(pMapper);
				}
				// The mapper and enumerator are released once the loop ends; any failure while
				// releasing is ignored.
				hr = pEnum == null ? 0 : Marshal.ReleaseComObject(pEnum);
			}
			catch
			{
			}
			// Runs only on the 'g' pass. Codecs are matched by GUID, and category lists that are
			// still null are skipped.
			if (codecInstallati == codecInstallatiDirectShowG && codecInstallatiDirectShowG != null)
			{
				Comparison<Codec> comp = delegate(Codec a, Codec b) { return a.GUID.CompareTo(b.GUID); };
				if (codecInstallatiDirectShowV != null)
				{
					List.RemoveBFromA(codecInstallatiDirectShowG, codecInstallatiDirectShowV, comp);
				}
				if (codecInstallatiDirectShowA != null)
				{
					List.RemoveBFromA(codecInstallatiDirectShowG, codecInstallatiDirectShowA, comp);
				}
				if (codecInstallatiDirectShowO != null)
				{
					List.RemoveBFromA(codecInstallatiDirectShowG, codecInstallatiDirectShowO, comp);
				}
			}
		}

		/// <summary>
		/// The G list is kept, so a later 'g' pass still works even if A, V and O have been
		/// cleared.
		/// </summary>
		internal void Reset()
		{
			codecInstallatiDirectShowA = null;
			codecInstallatiDirectShowV = null;
			codecInstallatiDirectShowO = null;
		}
	}
}
