<%@ Application Codebehind="Global.asax.cs" Inherits="Audio_Demo_Project.Global" Language="C#" %>
