// Client script of the directory browser: shows or hides the folder tree and copies a clicked
// node's path into the text box.
function dirbrowse_ShowHideTree(text, container, iframe, img, tree) {
    var div = document.getElementById(container);
    div.style.display = div.style.display == "none" ? "" : "none";
}

function dirbrowse_NodeClick(treeId, nodeId) {
    var node = document.getElementById(nodeId);
    var text = document.getElementById(treeId.replace(/heirarchyWebTree$/, "pathTextBox"));
    text.value = node.getAttribute("data-path").replace(/\\\\/g, "\\");
}
