<%@ Application Codebehind="Global.asax.cs" Inherits="Jalredex.TicketingSystem.API.WebApiApplication" Language="C#" %>
