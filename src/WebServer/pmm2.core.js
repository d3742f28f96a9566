// File browser for the folders that PelneRix serves.
// The server replaces the next line with FolderArray, FilterArray and ReadOnlyArray.
// generated JS goes here {35C4FD41-B129-41C8-A821-A03123D17230}

const JsonRequestId = "PleaseSendJson";
const DownLoadAllId = "DownLoadAllInThisFolder";
const DeleteAllId = "DeleteAllInThisFolder";

function isReadOnly(folder)
{
    return ReadOnlyArray[FolderArray.indexOf(folder)] === true;
}

function runDownLoadFile(route)
{
    const folder = route.substring(JsonRequestId.length);
    fetch("/" + route)
        .then(function (response) { return response.json(); })
        .then(function (files) { fillTable(folder, files); })
        .catch(function (error) { alert("Could not read the " + folder + " folder: " + error); });
}

function fillTable(folder, files)
{
    const body = document.getElementById(folder + "Table");
    body.innerHTML = "";
    files.forEach(function (file)
    {
        const row = body.insertRow();
        const nameCell = row.insertCell();
        const dateCell = row.insertCell();
        const actionCell = row.insertCell();
        if (file.LastWritenTo === "")
        {
            // The server's "no files" message.
            nameCell.textContent = file.FileName;
            return;
        }
        const link = document.createElement("a");
        link.href = "/" + folder + file.FileName;
        link.download = file.FileName;
        link.textContent = file.FileName;
        nameCell.appendChild(link);
        dateCell.textContent = new Date(file.LastWritenTo).toLocaleString();
        if (!isReadOnly(folder))
        {
            const button = document.createElement("button");
            button.textContent = "Delete";
            button.onclick = function ()
            {
                if (confirm("Delete " + file.FileName + "?"))
                {
                    sendDelete(folder, "/" + folder + file.FileName);
                }
            };
            actionCell.appendChild(button);
        }
    });
}

function sendDelete(folder, url)
{
    fetch(url, { method: "DELETE" })
        .then(function (response) { return response.text().then(function (text) { reportFailure(response, text); }); })
        .then(function () { runDownLoadFile(JsonRequestId + folder); });
}

function uploadFile(folder, file)
{
    fetch("/" + folder + file.name, { method: "POST", body: file })
        .then(function (response) { return response.text().then(function (text) { reportFailure(response, text); }); })
        .then(function () { runDownLoadFile(JsonRequestId + folder); });
}

function reportFailure(response, text)
{
    if (!response.ok)
    {
        alert(text);
    }
}

function addFolderTools(folder, index)
{
    const pane = document.getElementById(folder);
    const tools = document.createElement("div");
    tools.className = "folder-tools";

    const downloadAll = document.createElement("a");
    downloadAll.href = "/" + folder + DownLoadAllId;
    downloadAll.download = folder + ".zip";
    downloadAll.textContent = "Download all";
    tools.appendChild(downloadAll);

    if (!isReadOnly(folder))
    {
        const upload = document.createElement("input");
        upload.type = "file";
        if (FilterArray[index] !== "*")
        {
            upload.accept = FilterArray[index];
        }
        upload.onchange = function ()
        {
            if (upload.files.length > 0)
            {
                uploadFile(folder, upload.files[0]);
                upload.value = "";
            }
        };
        tools.appendChild(upload);

        const deleteAll = document.createElement("button");
        deleteAll.textContent = "Delete all";
        deleteAll.onclick = function ()
        {
            if (confirm("Delete every file in " + folder + "?"))
            {
                sendDelete(folder, "/" + folder + DeleteAllId);
            }
        };
        tools.appendChild(deleteAll);
    }
    pane.insertBefore(tools, pane.querySelector("table"));
}

function showTab(link)
{
    document.querySelectorAll(".nav-tabs li").forEach(function (item) { item.classList.remove("active"); });
    document.querySelectorAll(".tab-pane").forEach(function (pane) { pane.classList.remove("active", "in"); });
    link.parentElement.classList.add("active");
    document.getElementById(link.getAttribute("href").substring(1)).classList.add("active", "in");
}

document.querySelectorAll("a[data-toggle=tab]").forEach(function (link)
{
    link.addEventListener("click", function (event)
    {
        event.preventDefault();
        showTab(link);
    });
});
FolderArray.forEach(addFolderTools);
if (FolderArray.length > 0)
{
    runDownLoadFile(JsonRequestId + FolderArray[0]);
}
