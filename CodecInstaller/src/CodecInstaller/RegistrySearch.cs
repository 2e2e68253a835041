namespace CodecInstaller {
	using System;
	using System.Collections.Generic;
	using Microsoft.Win32;

	/// <summary>Provides access to Windows Registry keys and value seaching algorithm.</summary>
	internal class RegistrySearch {
		/// <summary>Gets or sets root Registry key for search algorihtm.</summary>
		public RegistryKey Key {
			get { return key; }
			set { key = value; }
		}

		/// <summary>Gets or sets query string for search algorihtm.</summary>
		public string Query {
			get { return query; }
			set { query = value; }
		}

		/// <summary>Gets or sets value indicating whether to search key names.</summary>
		public bool SearchKeys {
			get { return searchKeys; }
			set { searchKeys = value; }
		}

		/// <summary>Gets or sets value indicating whether to search value names.</summary>
		public bool SearchNames {
			get { return searchNames; }
			set { searchNames = value; }
		}

		/// <summary>Gets or sets value indicating whether to search values.</summary>
		public bool SearchValues {
			get { return searchValues; }
			set { searchValues = value; }
		}

		/// <summary>Gets or sets search algorihtm maximal level of depth.</summary>
		public int MaxDept {
			get { return maxDept; }
			set { maxDept = value; }
		}

		/// <summary>Gets or sets number of Match objects the earches algorihtm will find.</summary>
		public int MaxResults {
			get { return maxResults; }
			set { maxResults = value; }
		}

		/// <summary>
		/// Only key and query are checked; the flags and limits are stored as given. With all three
		/// search flags false the search walks the tree but can never record a match.
		/// </summary>
		public RegistrySearch( RegistryKey key, string query, bool searchKeys, bool searchNames, bool searchValues, int maxDept, int maxResults ) {
			if( key == null )
				throw new ArgumentNullException( "key" );
			if( query == null )
				throw new ArgumentNullException( "query" );

			this.key = key;
			this.query = query;
			this.searchKeys = searchKeys;
			this.searchNames = searchNames;
			this.searchValues = searchValues;
			this.maxDept = maxDept;
			this.maxResults = maxResults;
		}

		public List<Match> Search() {
			// A capacity of Int32.MaxValue would make the list try to reserve that many slots up
			// front, so "no limit" starts with an empty list instead. A negative maxResults throws
			// here.
			this.matches = this.maxResults == Int32.MaxValue ?
				new List<Match>() :
				new List<Match>( this.maxResults );

			// Reaching maxResults throws SearchCompleteException from any depth; catching it here
			// unwinds the whole recursion, and the using blocks on the way out dispose every
			// opened sub-key.
			try {
				this.runSearchKey( this.key, 0 );
			} catch( SearchCompleteException ) {
			}

			return this.matches;
		}

		/// <summary>
		/// The limit is checked only after a match is added, so with maxResults of zero or less the
		/// first match still ends the search with one result.
		/// </summary>
		private void runSearchKey( RegistryKey key, int currentDept ) {
			// key name search
			if( this.searchKeys && isMatch( key.Name ) ) {
				this.OnMatch( key );
				if( this.matches.Count >= this.maxResults )
					throw new SearchCompleteException();
			}

			// names or values search
			if( this.searchNames || this.searchValues )
				this.runSearchNamesOrValues( key );

			// sub-keys search
			if( currentDept++ < this.maxDept ) {
				// The depth counter has already been incremented, so children get currentDept + 1.
				// Example: maxDept 0 searches only the root key, and maxDept 1 adds its direct
				// sub-keys.
				String[] subKeysNames = key.GetSubKeyNames();
				foreach( String subKeyName in subKeysNames ) {
					try {
						// A sub-key that cannot be opened for reading raises SecurityException and
						// is skipped, together with everything below it, instead of failing the
						// search.
						using( RegistryKey subKey = key.OpenSubKey( subKeyName ) )
							this.runSearchKey( subKey, currentDept );
					} catch( System.Security.SecurityException ) { }
				}
			}
		}

		private void runSearchNamesOrValues( RegistryKey key ) {
			String[] valuesName = key.GetValueNames();

			foreach( String valueName in valuesName ) {
				// names search
				if( this.searchNames && isMatch( valueName ) ) {
					this.OnMatch( key, valueName );
					if( this.matches.Count >= this.maxResults )
						throw new SearchCompleteException();
				}

				// values search
				if( this.searchValues ) {
					// Any value type is compared through ToString(); for byte or string arrays
					// this gives the type name, not the contents.
					Object valueObject = key.GetValue( valueName );
					if( valueObject != null && isMatch( valueObject.ToString() ) ) {
						this.OnMatch( key, valueName, valueObject );
						if( this.matches.Count >= this.maxResults )
							throw new SearchCompleteException();
					}
				}
			}
		}

		private bool isMatch( String @string ) {
			// IndexOf(string) uses a culture-sensitive, case-sensitive comparison. An empty query
			// matches every string.
			return @string.IndexOf( this.query ) > -1;
		}

		/// <summary>
		/// The root key itself is also matched against the query, so its own full path can be a
		/// result.
		/// </summary>
		private void OnMatch( RegistryKey key ) {
			this.matches.Add( new Match( key.Name, null, null ) );
		}

		private void OnMatch( RegistryKey key, String name ) {
			this.matches.Add( new Match( key.Name, name, null ) );
		}

		private void OnMatch( RegistryKey key, String name, Object value ) {
			this.matches.Add( new Match( key.Name, name, value ) );
		}

		private RegistryKey key;
		private String query;
		private bool searchKeys;
		private bool searchNames;
		private bool searchValues;
		private int maxDept;
		private int maxResults;
		private List<Match> matches;

		/// <summary>Provides information about search results.</summary>
		public class Match {
			/// <summary>Gets or sets path to Registry key that has matches content.</summary>
			public String KeyName {
				get { return this.keyName; }
				set { this.keyName = value; }
			}

			/// <summary>Gets or sets name of value matches to query being searched.</summary>		
			public String Name {
				get { return this.name; }
				set { this.name = value; }
			}

			/// <summary>Gets or sets value that matches to query being searched.</summary>
			public Object Value {
				get { return this.value; }
				set { this.value = value; }
			}

			/// <summary>Initalize the new instance of the <see cref="Match"/> class with specified parameters.</summary>
			/// <param name="keyName">Registry key that path do KeyName property.</param>
			/// <param name="name">Value's name  that maches to name field to create.</param>
			/// <param name="value">Value that matches to name field to create.</param>
			public Match( String keyName, String name, Object value ) {
				// The argument name reported is "key" even though the parameter is keyName.
				if( keyName == null )
					throw new ArgumentNullException( "key" );

				this.keyName = keyName;
				this.name = name;
				this.value = value;
			}

			private string keyName;
			private string name;
			private Object value;
		}

		private class SearchCompleteException : Exception {
			public SearchCompleteException() : base() { }
		}
	}
}
