<%@ WebHandler Language="C#" Class="PrivaTo.App.Render.RenderFileHandler" %>
