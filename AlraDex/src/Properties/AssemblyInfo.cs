using System;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("AlraDex")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("CLR Release")]
[assembly: AssemblyCompany("Northwind Research")]
[assembly: AssemblyProduct("AlraDex")]
[assembly: AssemblyCopyright("Copyright (C) Northwind Research 2014 - 2016")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
[assembly: NeutralResourcesLanguageAttribute( "en-US" )]

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components. If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]

// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
[assembly: AssemblyVersion("1.55.1.1")]
