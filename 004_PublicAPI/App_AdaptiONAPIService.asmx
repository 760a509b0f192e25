<%@ WebService Language="C#" Class="PublicAPI.DGAPIService" %>
