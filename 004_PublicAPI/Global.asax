<%@ Application Inherits="PublicAPI.Global" Language="C#" %>
