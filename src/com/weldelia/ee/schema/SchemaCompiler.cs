/*
 * Compiles XML Schema documents into a prepared schema and holds the state that schema readers and
 * components share while doing so. The read entry points fetch documents through SchemaReader,
 * check their target namespace and run validate. validate then calls compile, makeAllAutomata and
 * checkAllAutomata in that order, with the working schema held in preparedSchema only during the
 * run. Components call back here to report errors and warnings, queue automata and restriction
 * checks, defer identity-constraint type checks, and consult caches of documents already read or
 * being read.
 */
using System;
using com.weldelia.config;
using com.weldelia.ee.schema.fsa;
using com.weldelia.ee.schema.sdoc;
using java.io;
using java.lang;
using java.util;
using javax.xml.transform;
using net.sf.saxon.@event;
using net.sf.saxon.expr.instruct;
using net.sf.saxon.lib;
using net.sf.saxon.om;
using net.sf.saxon.s9api;
using net.sf.saxon.trans;
using net.sf.saxon.type;
using net.sf.saxon.value;
namespace com.weldelia.ee.schema
{
	public class SchemaCompiler : object
	{
		private EnterpriseConfiguration config;

		private PreparedSchema preparedSchema;

		private int[] occurrenceLimits;

		private SchemaURIResolver schemaURIResolver;

		private ErrorReporter errorReporter;

		private HashMap identityConstraintsAwaitingTypeChecking;

		private int errorCount;

		private int xsdlVersion;

		private bool allowDanglingReferences;

		private HashMap documentsAlreadyRead;

		private HashSet documentsBeingRead;

		private PipelineConfiguration pipelineConfiguration;

		private SchemaDocumentTransformer chameleonTransformer;

		private SchemaDocumentTransformer overrideTransformer;

		private Set componentsReportedMissing;

		private Set scheduledForAutomaton;

		private Set scheduledForAutomatonCheck;

		public SchemaCompiler(EnterpriseConfiguration config)
		{
			identityConstraintsAwaitingTypeChecking = null;
			errorCount = 0;
			// The language version defaults to 10 until setLanguageVersion changes it.
			xsdlVersion = 10;
			documentsAlreadyRead = new HashMap(10);
			documentsBeingRead = new HashSet(10);
			chameleonTransformer = null;
			overrideTransformer = null;
			componentsReportedMissing = new HashSet();
			scheduledForAutomaton = new HashSet();
			scheduledForAutomatonCheck = new HashSet();
			this.config = config;
			errorReporter = config.makeErrorReporter();
			schemaURIResolver = config.getSchemaURIResolver();
			occurrenceLimits = config.getOccurrenceLimits();
			allowDanglingReferences = config.getBooleanProperty(Feature.DANGLING_REFERENCES_IN_TYPE_HIERARCHY);
		}

		public virtual void setLanguageVersion(int version)
		{
			xsdlVersion = version;
		}

		public virtual void setErrorReporter(ErrorReporter reporter)
		{
			errorReporter = reporter;
		}

		/// <summary>
		/// Returns the target namespace that results from the load. For a compiled SCM document
		/// this is simply the expected value passed in, since its components are imported directly
		/// and skip validation.
		/// </summary>
		public virtual string readSchema(PipelineConfiguration pipe, string baseURI, string schemaLocation, string expected)
		{
			Source source = SchemaReader.getSource(baseURI, schemaLocation, pipe, expected);
			if (source == null)
			{
				string text = new StringBuilder().append("No schema could be loaded at location ").append(schemaLocation).toString();
				throw new SchemaException(text);
			}
			SchemaDocument schemaDocument = SchemaReader.read(source, this, pipe, null);
			if (schemaDocument.isCompiledSchemaDocument())
			{
				try
				{
					getConfiguration().importComponents(schemaDocument.getDocument().getRootNode());
					return expected;
				}
				catch (XPathException e)
				{
					throw new SchemaException(e);
				}
			}
			return processSchemaDocument(schemaDocument, schemaLocation, expected);
		}

		public virtual void makeAllAutomata()
		{
			Iterator iterator = scheduledForAutomaton.iterator();
			while (true)
			{
				if (!iterator.hasNext())
				{
					break;
				}
				UserComplexType userComplexType = (UserComplexType)iterator.next();
				userComplexType.makeAutomaton(this);
			}
		}

		/// <summary>
		/// Each queued pair is [base, derived], as stored by scheduleAutomatonCheck. Both automata
		/// must already exist, so this runs after makeAllAutomata. A null result from
		/// subsumesMachine means the restriction is valid. A result starting with "?" means it
		/// could not be decided, and the marker is stripped before the text is quoted. The first
		/// failure is reported and then thrown, so later pairs are not checked.
		/// </summary>
		public virtual void checkAllAutomata()
		{
			Iterator iterator = scheduledForAutomatonCheck.iterator();
			while (true)
			{
				if (!iterator.hasNext())
				{
					break;
				}
				UserComplexType[] pair = (UserComplexType[])iterator.next();
				UserComplexType derivedType = pair[1];
				UserComplexType baseType = pair[0];
				string text = FiniteStateMachine.subsumesMachine(baseType.getFiniteStateMachine(), derivedType.getFiniteStateMachine(), this);
				if (text != null)
				{
					string message = text.StartsWith("?", StringComparison.Ordinal) ? new StringBuilder().append("Saxon is unable to determine whether or not the content model of the complex type ").append(derivedType.getDescription()).append(" is a valid restriction of the content model of the type ").append(baseType.getDescription()).append(". ").append(text.Substring(1)).toString() : new StringBuilder().append("The content model of the complex type ").append(derivedType.getDescription()).append(" is not a valid restriction of the content model of the type ").append(baseType.getDescription()).append(". ").append(text)
						.toString();
					error(message, derivedType);
					throw new SchemaException(message);
				}
			}
		}

		/// <summary>
		/// Reads several locations, merging each document's schema into one, and then compiles the
		/// merged result once. Failures caused by an IOException only produce a warning, so an
		/// unreachable location is skipped. Any other failure is kept and thrown after the loop,
		/// and if there are several, the last one is thrown.
		/// </summary>
		public virtual void readMultipleSchemas(PipelineConfiguration pipe, string baseURI, Collection schemaLocations, string expected)
		{
			string[] locations = new string[schemaLocations.size()];
			int count = 0;
			Iterator iterator = schemaLocations.iterator();
			while (iterator.hasNext())
			{
				locations[count++] = (string)iterator.next();
			}
			Source[] sources = SchemaReader.getSources(baseURI, locations, pipe, expected);
			// If no sources were resolved, nothing is compiled and no error is raised.
			if (sources.Length == 0)
			{
				return;
			}
			bool documentRead = false;
			SchemaException ex = null;
			PreparedSchema preparedSchema = null;
			for (int i = 0; i < sources.Length; i++)
			{
				try
				{
					Source source = sources[i];
					SchemaDocument schemaDocument = SchemaReader.read(source, this, pipe, null);
					if (schemaDocument.isCompiledSchemaDocument())
					{
						throw new SchemaException("Only source schema documents (not SCM compiled schemas) are accepted here");
					}
					// This is set before the namespace check. A mismatched document therefore
					// still counts as read, and the mismatch surfaces through ex instead.
					documentRead = true;
					SingleNamespaceSchema schema = schemaDocument.getXSDSchema().getSchema();
					if (preparedSchema == null)
					{
						preparedSchema = schema;
					}
					else
					{
						preparedSchema = PreparedSchema.merge(preparedSchema, schema);
					}
					string targetNamespace = schemaDocument.getTargetNamespace();
					if (expected != null && !expected.Equals(targetNamespace))
					{
						string text = new StringBuilder().append("Schema at ").append(locations[i]).append(" has target namespace \"")
							.append(targetNamespace)
							.append("\" but requested namespace was \"")
							.append(expected)
							.append('"')
							.toString();
						throw new SchemaException(text);
					}
				}
				catch (SchemaException e)
				{
					if (e.getException() is IOException)
					{
						XmlProcessingException incident = new XmlProcessingException(e);
						incident.setWarning(true);
						pipe.getErrorReporter().report(incident);
					}
					else
					{
						ex = e;
					}
				}
			}
			if (ex != null)
			{
				throw ex;
			}
			if (!documentRead)
			{
				throw new SchemaException("No valid schema was found");
			}
			// The merged schema is only visible through preparedSchema during compilation and is
			// cleared afterwards, so it is not returned.
			this.preparedSchema = preparedSchema;
			compile();
			makeAllAutomata();
			checkAllAutomata();
			this.preparedSchema = null;
		}

		/// <summary>
		/// The chosen reporter is also installed on this compiler and stays in place after the
		/// call. Since no schema location is passed on, a namespace mismatch is raised with code
		/// XTSE0215.
		/// </summary>
		public virtual string readInlineSchema(NodeInfo root, string expected, ErrorReporter errorReporter)
		{
			ErrorReporter reporter = (errorReporter == null) ? getErrorReporter() : errorReporter;
			setErrorReporter(reporter);
			PipelineConfiguration pipelineConfiguration = config.makePipelineConfiguration();
			pipelineConfiguration.setErrorReporter(reporter);
			pipelineConfiguration.setHostLanguage(HostLanguage.XSLT);
			SchemaDocument doc = SchemaReader.read(root, this, pipelineConfiguration, null);
			return processSchemaDocument(doc, null, expected);
		}

		/// <summary>
		/// The document's own error count is checked first. For example, 1 gives "One error was
		/// found…" and 3 gives "3 errors were found…". preparedSchema is set for the duration of
		/// the compile and reset to null before the result is returned.
		/// </summary>
		public virtual PreparedSchema validate(SchemaDocument doc)
		{
			if (doc.isCompiledSchemaDocument())
			{
				throw new SchemaException("Only source schema documents (not SCM compiled schemas) are accepted here");
			}
			SingleNamespaceSchema schema = doc.getXSDSchema().getSchema();
			preparedSchema = schema;
			int errorCount = doc.getXSDSchema().getErrorCount();
			if (errorCount > 0)
			{
				string text = new StringBuilder().append((errorCount == 1) ? "One error was" : new StringBuilder().append(errorCount).append(" errors were").toString()).append(" found while processing the schema").toString();
				throw new SchemaException(text);
			}
			Iterator iterator = doc.getXSDSchema().getGlobalParams().iterator();
			while (iterator.hasNext())
			{
				GlobalParam globalParam = (GlobalParam)iterator.next();
				preparedSchema.addGlobalParam(globalParam);
			}
			compile();
			makeAllAutomata();
			checkAllAutomata();
			PreparedSchema result = preparedSchema;
			preparedSchema = null;
			return result;
		}

		/// <summary>
		/// Each call increments errorCount, so getErrorCount reflects every reported error.
		/// </summary>
		public virtual void error(string message, Location locator)
		{
			errorCount++;
			XmlProcessingIncident xmlProcessingIncident = new XmlProcessingIncident(message, "SXXP0006", locator);
			getErrorReporter().report(xmlProcessingIncident);
		}

		public virtual EnterpriseConfiguration getConfiguration()
		{
			return config;
		}

		public virtual PreparedSchema getPreparedSchema()
		{
			return preparedSchema;
		}

		public virtual NamePool getNamePool()
		{
			return config.getNamePool();
		}

		public virtual int getLanguageVersion()
		{
			return xsdlVersion;
		}

		public virtual bool isAllowDanglingReferences()
		{
			return allowDanglingReferences;
		}

		public virtual void warning(string message, Location locator)
		{
			// Locations inside the stylesheet applied by doOverrideTransformation are replaced
			// with a synthetic location, with -1 for both line and column.
			if (locator.getSystemId() != null && locator.getSystemId().EndsWith("override.xsl", StringComparison.Ordinal))
			{
				locator = new net.sf.saxon.expr.parser.Loc("schema_document_resulting_from_override_processing", -1, -1);
			}
			XmlProcessingIncident xmlProcessingIncident = new XmlProcessingIncident(message, "SXWN9000", locator).asWarning();
			getErrorReporter().report(xmlProcessingIncident);
		}

		/// <summary>
		/// The map is created on first use. A key equal to one already held replaces its context
		/// type.
		/// </summary>
		public virtual void addPendingTypeCheck(IdentityConstraintReference constraint, SchemaType contextItemType)
		{
			if (identityConstraintsAwaitingTypeChecking == null)
			{
				identityConstraintsAwaitingTypeChecking = new HashMap(20);
			}
			identityConstraintsAwaitingTypeChecking.put(constraint, contextItemType);
		}

		public virtual int[] getOccurrenceLimits()
		{
			return occurrenceLimits;
		}

		public virtual ErrorReporter getErrorReporter()
		{
			if (errorReporter == null)
			{
				errorReporter = config.makeErrorReporter();
			}
			return errorReporter;
		}

		/// <summary>
		/// The pending map is cleared only when every check succeeds. If an XPathException escapes,
		/// it is wrapped in a SchemaException and the map is left as it was.
		/// </summary>
		public virtual void typeCheckIdentityConstraints()
		{
			try
			{
				if (identityConstraintsAwaitingTypeChecking != null)
				{
					Iterator iterator = identityConstraintsAwaitingTypeChecking.entrySet().iterator();
					while (true)
					{
						if (!iterator.hasNext())
						{
							break;
						}
						Map.Entry mapEntry = (Map.Entry)iterator.next();
						IdentityConstraint target = ((IdentityConstraintReference)mapEntry.getKey()).getTarget();
						SchemaType contextItemType = (SchemaType)mapEntry.getValue();
						target.typeCheck(this, contextItemType);
					}
					identityConstraintsAwaitingTypeChecking = null;
				}
			}
			catch (XPathException e)
			{
				throw new SchemaException(e);
			}
		}

		/// <summary>
		/// Returns true only the first time a given kind and name is seen. For example, "element
		/// Q{urn:a}x" is true once and false after that, which lets callers report each missing
		/// component once.
		/// </summary>
		public virtual bool reportMissingComponent(string componentType, StructuredQName componentName)
		{
			string name = new StringBuilder().append(componentType).append(" ").append(componentName.getEQName()).toString();
			return componentsReportedMissing.add(name);
		}

		/// <summary>
		/// Compiled documents return the expected namespace unchanged. Otherwise the target
		/// namespace must match expected when one is given. The location is added to the message
		/// only when it is known.
		/// </summary>
		private string processSchemaDocument(SchemaDocument doc, string schemaLocation, string expected)
		{
			if (doc.isCompiledSchemaDocument())
			{
				return expected;
			}
			string targetNamespace = doc.getTargetNamespace();
			if (expected != null && !expected.Equals(targetNamespace))
			{
				string location;
				if (schemaLocation != null)
				{
					location = new StringBuilder().append("at location ").append(schemaLocation).append(" ").toString();
				}
				else
				{
					location = "";
				}
				SchemaException ex = new SchemaException(new StringBuilder().append("Schema ").append(location).append("has target namespace \"")
					.append(targetNamespace)
					.append("\" but requested namespace was \"")
					.append(expected)
					.append('"')
					.toString());
				if (schemaLocation == null)
				{
					ex.setErrorCode("XTSE0215");
				}
				throw ex;
			}
			SingleNamespaceSchema schema = doc.getXSDSchema().getSchema();
			preparedSchema = schema;
			validate(doc);
			preparedSchema = null;
			Collection globalParams = doc.getXSDSchema().getGlobalParams();
			Iterator iterator = globalParams.iterator();
			while (iterator.hasNext())
			{
				GlobalParam globalParam = (GlobalParam)iterator.next();
				schema.addGlobalParam(globalParam);
			}
			return targetNamespace;
		}

		/// <summary>
		/// preparedSchema must be set before this is called, because it is dereferenced directly.
		/// </summary>
		public virtual void compile()
		{
			if (!preparedSchema.validate(this))
			{
				throw new SchemaException("The schema is invalid");
			}
		}

		public virtual void setPreparedSchema(PreparedSchema schema)
		{
			preparedSchema = schema;
		}

		public virtual int getErrorCount()
		{
			return errorCount;
		}

		/// <summary>
		/// minimum must be at least 1 and strictly less than maximum. For example, (1, 1) and (0,
		/// 5) are both rejected, while (1, 2) is accepted.
		/// </summary>
		public virtual void setOccurrenceLimits(int minimum, int maximum)
		{
			if (minimum < 1 || minimum >= maximum)
			{
				throw new IllegalArgumentException("Invalid occurrence limits: min<1 or max<min");
			}
			occurrenceLimits = new int[2] { minimum, maximum };
		}

		public virtual void setBeingRead(string systemId)
		{
			documentsBeingRead.add(systemId);
		}

		public virtual bool isBeingRead(string systemId)
		{
			return documentsBeingRead.contains(systemId);
		}

		/// <summary>
		/// Moves the document out of the being-read set. The cache key joins the system ID and
		/// target namespace with "##", so the same file read under two namespaces is cached twice.
		/// </summary>
		public virtual void markAsRead(string systemId, XSDSchema schema)
		{
			documentsBeingRead.remove(systemId);
			documentsAlreadyRead.put(new StringBuilder().append(systemId).append("##").append(schema.getTargetNamespace())
				.toString(), schema);
		}

		/// <summary>
		/// The key must be built exactly as in markAsRead, for example "a.xsd##urn:x".
		/// </summary>
		public virtual XSDSchema getExistingSchemaDocument(string systemId, string targetNamespace)
		{
			return (XSDSchema)documentsAlreadyRead.get(new StringBuilder().append(systemId).append("##").append(targetNamespace).toString());
		}

		public virtual PipelineConfiguration getPipelineConfiguration()
		{
			return pipelineConfiguration;
		}

		public virtual void setPipelineConfiguration(PipelineConfiguration pipelineConfiguration)
		{
			this.pipelineConfiguration = pipelineConfiguration;
		}

		public virtual SchemaURIResolver getSchemaURIResolver()
		{
			return schemaURIResolver;
		}

		private void retainSchemaComponents(PreparedSchema retainedSchema)
		{
			if (preparedSchema == null)
			{
				preparedSchema = retainedSchema;
			}
			else
			{
				preparedSchema = PreparedSchema.merge(preparedSchema, retainedSchema);
			}
		}

		/// <summary>
		/// The transformer is created on first use and reused after that. The referrer's target
		/// namespace is passed as newTargetNamespace. This relies on the pipelineConfiguration
		/// field having been set through setPipelineConfiguration.
		/// </summary>
		public virtual SchemaDocument doChameleonTransformation(NodeInfo input, SchemaElement referrer)
		{
			if (chameleonTransformer == null)
			{
				chameleonTransformer = new SchemaDocumentTransformer(config, "chameleon.xsl");
			}
			GlobalParameterSet globalParameterSet = new GlobalParameterSet();
			globalParameterSet.put(new StructuredQName("", "", "newTargetNamespace"), new AnyURIValue(referrer.getXSDSchema().getTargetNamespace()));
			return new SchemaDocument(chameleonTransformer.transform(this, pipelineConfiguration, referrer, input, globalParameterSet));
		}

		/// <summary>
		/// As with the chameleon case, the transformer is created once. Here the referring element
		/// itself is passed as the overrideElement parameter.
		/// </summary>
		public virtual SchemaDocument doOverrideTransformation(NodeInfo input, SchemaElement referrer)
		{
			if (overrideTransformer == null)
			{
				overrideTransformer = new SchemaDocumentTransformer(config, "override.xsl");
			}
			GlobalParameterSet globalParameterSet = new GlobalParameterSet();
			globalParameterSet.put(new StructuredQName("", "", "overrideElement"), referrer);
			return new SchemaDocument(overrideTransformer.transform(this, pipelineConfiguration, referrer, input, globalParameterSet));
		}

		public virtual void scheduleAutomaton(UserComplexType type)
		{
			scheduledForAutomaton.add(type);
		}

		/// <summary>
		/// Arrays compare by identity in a HashSet, so every call adds a new entry even when the
		/// same pair is passed again.
		/// </summary>
		public virtual void scheduleAutomatonCheck(UserComplexType @base, UserComplexType sub)
		{
			scheduledForAutomatonCheck.add(new UserComplexType[2] { @base, sub });
		}
	}
}
